using System.Collections.Generic;
using GameCore;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public class EngineLoopTests
    {
        [Fact]
        public void Listeners_run_each_frame_from_their_coroutine_or_once_a_second_from_Update_while_active()
        {
            EngineLoop.Reset();
            var go = new GameObject("listener");
            var listener = go.AddComponent<EndOfFrameListener>();
            var frames = new List<int>();
            listener.AddListener(() => frames.Add(Time.frameCount));
            var seconds = new List<float>();
            go.AddComponent<IntervalTimeUpdateListener>().AddListener(x => seconds.Add(x.nextUpdateTime));

            EngineLoop.Tick(103);
            Assert.Equal(103, frames.Count);
            Assert.True(frames[0] < frames[1] && frames[1] < frames[2]);
            Assert.Equal(3, seconds.Count);
            Assert.True(seconds[1] - seconds[0] >= 1 && seconds[2] - seconds[1] >= 1);

            go.SetActive(false);
            EngineLoop.Tick(2);
            Assert.Equal(103, frames.Count);

            go.SetActive(true);
            EngineLoop.Tick();
            Assert.Equal(104, frames.Count);

            listener.RemoveListener(null);
            EngineLoop.Tick();
            Assert.True(listener == null);
            Assert.False(go.GetComponent<EndOfFrameListener>());
        }
    }
}
