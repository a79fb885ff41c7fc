using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using VelreLin.Utility.Runtime.Movement;
using Viewer.Utility.Runtime;
using Xunit;
using InsertType = Viewer.Utility.Runtime.VelreLinUtilityRuntimeBaseControl.InsertType;

namespace Program.Tests
{
    public class RuntimeUtilityTests : EngineTest
    {
        private static void SetField(object target, string name, object value) =>
            target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

        private static Transform Node(string name, Vector3 position, Transform parent = null)
        {
            var t = new GameObject(name).transform;
            if (parent != null) t.SetParent(parent);
            t.position = position;
            return t;
        }

        [Fact]
        public void Init_HandsAnchorsToFollowers_WhichTrailTheNearerAnchor()
        {
            var anchors = new Dictionary<InsertType, Transform>
            {
                { InsertType.Loc_Body_A, Node("Body", Vector3.zero) },
                { InsertType.Loc_Head_A, Node("Head", new Vector3(0, 5, 0)) },
            };
            var character = new GameObject("Character");
            var control = character.AddComponent<VelreLinUtilityRuntimeBaseControl>();
            // The scene sets the insert types in the inspector; the host hands over the anchors.
            SetField(control, "insertToTransform1", InsertType.Loc_Body_A);
            SetField(control, "insertToTransform2", InsertType.Loc_Head_A);
            control.OnGetTransform1 = type => anchors.GetValueOrDefault(type);
            control.OnGetTransform2 = type => anchors.GetValueOrDefault(type);

            var effect = Node("Bubbles", Vector3.zero, character.transform);
            var follower = effect.gameObject.AddComponent<SmoothFollower>();
            var bubbleRoot = Node("BubbleRoot", Vector3.zero, effect);
            SetField(follower, "followerRoot", bubbleRoot);
            var nearBody = Node("Bubble1", new Vector3(1, 0, 0), bubbleRoot);
            var nearHead = Node("Bubble2", new Vector3(0, 6, 0), bubbleRoot);

            control.Init();
            anchors[InsertType.Loc_Body_A].position = new Vector3(10, 0, 0);
            anchors[InsertType.Loc_Head_A].position = new Vector3(0, 5, 10);

            EngineHost.RunFrames(3);
            Assert.InRange(nearBody.position.x, 1.01f, 10.99f);
            EngineHost.RunFrames(200);
            Assert.True(Vector3.Distance(nearBody.position, new Vector3(11, 0, 0)) < 0.01f, nearBody.position.ToString());
            Assert.True(Vector3.Distance(nearHead.position, new Vector3(0, 6, 10)) < 0.01f, nearHead.position.ToString());
        }
    }
}
