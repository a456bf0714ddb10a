using System.Collections.Generic;
using GameCore;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EngineLoopTests
    {
        [Fact]
        public void EndOfFrameListener_calls_its_listeners_each_frame_from_its_coroutine_while_active()
        {
            EngineLoop.Reset();
            var go = new GameObject("listener");
            var listener = go.AddComponent<EndOfFrameListener>();
            var frames = new List<int>();
            listener.AddListener(() => frames.Add(Time.frameCount));

            EngineLoop.Tick(3);
            Assert.Equal(3, frames.Count);
            Assert.True(frames[0] < frames[1] && frames[1] < frames[2]);

            go.SetActive(false);
            EngineLoop.Tick(2);
            Assert.Equal(3, frames.Count);

            go.SetActive(true);
            EngineLoop.Tick();
            Assert.Equal(4, frames.Count);

            listener.RemoveListener(null);
            EngineLoop.Tick();
            Assert.True(listener == null);
            Assert.False(go.GetComponent<EndOfFrameListener>());
        }
    }
}
