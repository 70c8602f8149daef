using MireVio.ModelViewer;
using UnityEngine;
using Xunit;

namespace ViewerRuleTests
{
    public class WELRONORNetworkInputTests
    {
        [Fact]
        public void MessageObjectStringRoundTripsInputAndTouches()
        {
            Host.Reset();
            var touches = new[]
            {
                new Touch { position = new Vector2(10, 20), phase = TouchPhase.Moved },
                new Touch { position = new Vector2(30, 40), phase = TouchPhase.Ended },
            };
            var input = new WELRONORNetworkInput(
                new Vector3(100, 200, 0),
                new[] { true, false, false, false, false },
                new[] { false, true, false, false, false },
                new[] { false, false, false, false, true },
                -0.25f, 2, touches, 800, 600, 0.02f, true);

            var message = JsonUtility.FromJson<MV_LoadModel.MessageObject>(input.AsMessageObjectString());
            Assert.Equal("WELRONORNetworkInput", message.type);
            var back = JsonUtility.FromJson<WELRONORNetworkInput>(message.data);

            Assert.Equal(new Vector3(100, 200, 0), back.mousePosition);
            Assert.Equal(new[] { true, false, false, false, false }, back._mouseButton);
            Assert.Equal(new[] { false, true, false, false, false }, back._mouseButtonDown);
            Assert.Equal(new[] { false, false, false, false, true }, back._mouseButtonUp);
            Assert.Equal(-0.25f, back.GetAxis("Mouse ScrollWheel"));
            Assert.Equal((800, 600), (back.screenWidth, back.screenHeight));
            Assert.True(back.isOverPanel);
            Assert.Equal(2, back.touchCount);
            Assert.Equal(new Vector2(10, 20), back.GetTouch(0).position);
            Assert.Equal(TouchPhase.Moved, back.GetTouch(0).phase);
            Assert.Equal(new Vector2(30, 40), back.GetTouch(1).position);
            Assert.Equal(TouchPhase.Ended, back.GetTouch(1).phase);

            // A sixth touch is counted but not carried.
            var six = new WELRONORNetworkInput(Vector3.zero, new bool[5], new bool[5], new bool[5], 0, 6, new Touch[6], 800, 600, 0.02f, false);
            message = JsonUtility.FromJson<MV_LoadModel.MessageObject>(six.AsMessageObjectString());
            Assert.Equal(6, JsonUtility.FromJson<WELRONORNetworkInput>(message.data).touchCount);
        }
    }
}
