using System.Linq;
using Cysharp.Threading.Tasks;
using Servers;
using SolriBex.Shared;
using SolriBex.Studio;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Xunit;
using static Program.Tests.UiKit;

namespace Program.Tests
{
    /// <summary>The chat log fed by the streaming chatbot, and the tracking events, against the backend stand-in.</summary>
    public class ChatAndTrackingTests : EngineTest
    {
        readonly BackendServer backend = new BackendServer();

        public ChatAndTrackingTests()
        {
            backend.Start(0);
            HostMap.Map("api-staging.chatbot.example", "127.0.0.1:" + backend.Port);
            HostMap.Map("api2.tracking-service.example", "127.0.0.1:" + backend.Port);
        }

        public override void Dispose()
        {
            backend.Stop();
            HostMap.Clear();
            base.Dispose();
        }

        static BubbleChat Bubble(string name)
        {
            var bubble = Node<BubbleChat>(name);
            bubble.text = Node<TextMeshProUGUI>("Text", bubble.transform);
            bubble.gameObject.SetActive(false);
            return EngineHost.Prefab(bubble.gameObject).GetComponent<BubbleChat>();
        }

        [Fact]
        public void ChatLog_ShowsTheUsersLine_ThenTypesTheStreamedReply()
        {
            var canvas = Node<Canvas>("Canvas");
            var holder = Node("ChatLog", canvas.transform);
            holder.SetActive(false);
            var log = holder.AddComponent<ChatLog>();
            log.scroll = Node<ScrollRect>("Scroll", log.transform);
            log.parent = Node("Content", log.scroll.transform).transform;
            log.bubblePlayer = Bubble("BubblePlayer");
            log.bubbleAI = Bubble("BubbleAI");
            log.bubbleAITyping = Bubble("BubbleTyping");
            log.bubbleTimeStamp = Bubble("BubbleTimeStamp");
            log.maxIndex = 1;
            holder.SetActive(true);
            var chatbot = new GameObject("Chatbot").AddComponent<StreamingChatManager>();
            EngineHost.Frame();

            bool done = false;
            log.AddToHistory(new ChatHistory { chat = "hello there", isPlayer = true });
            log.Typing();
            log.StartStream();
            log.StartTyping();
            chatbot.StreamChat(log.BuildChatHistoryOpenAI(), null, chunk => log.AddMessage(string.Concat(chunk.content)), null, () => { log.EndStream(); done = true; });
            Assert.True(EngineHost.RunUntil(() => done && !log.IsStreaming && !log.isTyping, 500));

            var texts = log.parent.GetComponentsInChildren<BubbleChat>().Select(b => b.text.text).ToArray();
            Assert.Equal(new[] { "Today", "hello there", "You said: hello there" }, texts);
        }

        [Fact]
        public void TrackingEvent_ReachesTheBackend_OnlyWithAnIssuedToken()
        {
            var request = new TrackingRequest { EventType = "page_view", EventName = "studio_opened" };
            RestHttp.AccessToken = "not-issued";
            var (refused, _) = Send(request);
            Assert.Null(refused);
            RestHttp.AccessToken = BackendSession.SignIn(backend, "ada@example.com");
            var (accepted, code) = Send(request);
            Assert.Equal(200, code);
            Assert.Equal("studio_opened", (string)backend.EventsOf("ada@example.com").Single()["event_name"]);
        }

        static (TrackingResponse, long) Send(TrackingRequest request)
        {
            var task = LiveTrackingDataAPI.SendLiveTrackingData(request);
            Assert.True(EngineHost.RunUntil(() => task.GetAwaiter().IsCompleted, 300));
            return task.GetAwaiter().GetResult();
        }
    }
}
