// Stand-in for TikTokLiveSharp / TikTokLiveUnity: the live service can't be reached from here, so connecting fails and events come only when a host or test raises them.
using System;
using System.Threading.Tasks;
using TikTokLiveSharp.Client;
using TikTokLiveSharp.Events;
using TikTokLiveSharp.Events.Objects;
using UnityEngine;

namespace TikTokLiveSharp.Events.Objects
{
    public class User
    {
        public User(string uniqueId) { UniqueId = uniqueId; }

        public string UniqueId { get; }
    }

    public class Gift
    {
        public Gift(string name) { Name = name; }

        public string Name { get; }

        public override string ToString() => Name;
    }
}

namespace TikTokLiveSharp.Events
{
    public class Chat
    {
        public Chat(User sender, string message) { Sender = sender; Message = message; }

        public User Sender { get; }
        public string Message { get; }
    }

    public class Like
    {
        public Like(User sender) { Sender = sender; }

        public User Sender { get; }
    }

    public class Join
    {
        public Join(User user) { Sender = user; }

        public User Sender { get; }
    }

    public class TikTokGift
    {
        public TikTokGift(User sender, Gift gift) { Sender = sender; Gift = gift; }

        public User Sender { get; }
        public Gift Gift { get; }
    }
}

namespace TikTokLiveSharp.Client
{
    public delegate void TikTokEventHandler<TEventArgs>(TikTokLiveClient sender, TEventArgs e);

    /// <summary>The client of one live room: which host it was asked for.</summary>
    public class TikTokLiveClient
    {
        public string HostName { get; internal set; }
        public string RoomId { get; internal set; }
    }
}

namespace TikTokLiveUnity
{
    public class TikTokLiveManager : MonoBehaviour
    {
        private static TikTokLiveManager instance;

        /// <summary>The manager in the scene; one is made when the scene has none.</summary>
        public static TikTokLiveManager Instance
        {
            get
            {
                if (instance == null) instance = FindObjectOfType<TikTokLiveManager>(true);
                if (instance == null) instance = new GameObject(nameof(TikTokLiveManager)).AddComponent<TikTokLiveManager>();
                return instance;
            }
        }

        private readonly TikTokLiveClient client = new TikTokLiveClient();

        public event TikTokEventHandler<bool> OnConnected;
        public event TikTokEventHandler<bool> OnDisconnected;
        public event TikTokEventHandler<Join> OnJoin;
        public event TikTokEventHandler<Like> OnLike;
        public event TikTokEventHandler<Chat> OnChatMessage;
        public event TikTokEventHandler<TikTokGift> OnGift;

        public bool Connected => false;
        public bool Connecting => false;
        public string HostName => client.HostName;
        public string RoomId => client.RoomId;

        private void Awake()
        {
            if (instance == null) instance = this;
        }

        /// <summary>
        /// Asks for the live room of <paramref name="uniqueId"/>. The service can't be reached, so the
        /// task fails and the manager stays disconnected; <paramref name="onException"/> is for errors of
        /// a running connection and <paramref name="onConnected"/> for its start, neither of which comes.
        /// </summary>
        public Task ConnectToStream(string uniqueId, Action<Exception> onException = null, Action onConnected = null)
        {
            client.HostName = uniqueId;
            client.RoomId = null;
            return Task.FromException(new InvalidOperationException($"The TikTok live service can't be reached for '{uniqueId}'."));
        }

        /// <summary>Never connected, so there is nothing to leave.</summary>
        public Task DisconnectFromLivestream() => Task.CompletedTask;

        /// <summary>Host API: a viewer joined.</summary>
        public void RaiseJoin(Join join) => OnJoin?.Invoke(client, join);

        /// <summary>Host API: a viewer liked.</summary>
        public void RaiseLike(Like like) => OnLike?.Invoke(client, like);

        /// <summary>Host API: a chat message came in.</summary>
        public void RaiseChatMessage(Chat chat) => OnChatMessage?.Invoke(client, chat);

        /// <summary>Host API: a gift came in.</summary>
        public void RaiseGift(TikTokGift gift) => OnGift?.Invoke(client, gift);
    }
}
