/*
 * Reads TikTok live events through the TikTokLiveManager singleton instead of the base class's
 * fetch-and-poll flow. Initialize overrides the base without calling it. It subscribes handlers to
 * the manager's connect, disconnect, join, like, chat and gift events, then connects to the host's
 * stream and sets isActive if that succeeds. Chat messages, gifts and connection changes are only
 * written to the Unity log. Stop disconnects from the livestream and then clears isActive.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using UnityEngine;
using TikTokLiveUnity;
using TikTokLiveSharp.Events;
using TikTokLiveSharp.Events.Objects;
using TikTokLiveSharp.Client;

namespace SolriBex.AILivestream
{
    public class TikTokLiveChatReader : LiveChatReader
    {
        string hostId;
        /// <summary>
        /// Each access goes through TikTokLiveManager.Instance, so every use in this class reaches
        /// the same shared instance.
        /// </summary>
        private TikTokLiveManager mgr { get { return TikTokLiveManager.Instance; } }

        public async override UniTask Initialize(string hostId)
        {
            // 監聽事件
            this.hostId = hostId;
            mgr.OnConnected += ConnectStatusChange;
            mgr.OnDisconnected += ConnectStatusChange;
            mgr.OnJoin += OnJoin;
            mgr.OnLike += OnLike;
            mgr.OnChatMessage += OnComment;
            mgr.OnGift += OnGift;
            try
            {
                // Errors reported through the callback go to Debug.LogException. Exceptions thrown
                // by the call itself are caught below and leave isActive unset.
                await mgr.ConnectToStream(this.hostId, Debug.LogException, null);
                Debug.Log("Connected to TikTok live chat using HostID: " + this.hostId);
                isActive = true;
            }
            catch (Exception e)
            {
                Debug.LogError($"Error connecting to TikTok live chat: {e.Message}");
            }
        }

        protected async override UniTask<string> FetchChatId(string streamId)
        {
            // Returns the manager's current room ID; the Initialize override here never calls it.
            return await UniTask.FromResult(mgr.RoomId);
        }
        
        protected async override UniTask StartFetchingChatMessages(string chatId)
        {
            await UniTask.CompletedTask;
        }

        // 連線狀態切換
        private void ConnectStatusChange(TikTokLiveClient sender, bool e)
        {
            UpdateStatus();
        }

        // 更新狀態
        private void UpdateStatus()
        {
            bool conn = mgr.Connected;
            bool connecting = mgr.Connecting;
            Debug.Log($"Connected: {conn}, Connecting: {connecting}");

            string name = mgr.HostName;
            string roomId = mgr.RoomId;
            Debug.Log($"HostName: {name}, RoomId: {roomId}");
        }

        // 收到禮物事件
        private void OnGift(TikTokLiveClient sender, TikTokGift gift)
        {
            Debug.Log($"Gift received from: {gift.Sender.UniqueId}, Gift: {gift.Gift.Name}, Count: {gift.Gift}");
        }

        // 有人加入
        private void OnJoin(TikTokLiveClient sender, Join join)
        {
        }

        //有人按喜歡
        private void OnLike(TikTokLiveClient sender, Like like)
        {
        }

        // 接收到聊天訊息
        private void OnComment(TikTokLiveClient sender, Chat comment)
        {
            Debug.Log($"Comment from {comment.Sender.UniqueId}: {comment.Message}");
        }

        public async override UniTask Stop()
        {
            // 與TikTok伺服器脫離連線
            await mgr.DisconnectFromLivestream();
            // isActive is cleared only after the disconnect has completed.
            isActive = false;
        }
    }
}
