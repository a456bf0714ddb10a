/*
 * Plays a sprite animation made of an ordered list of timed frames. Update adds elapsed time, and
 * SetTime maps time plus timeOffset to a position within the total duration, wrapping it when loop
 * is set and clamping it otherwise. It then scans the frames from a cached index, sets
 * currentFrame and calls processFrame. Each command of a frame goes to invokeFrameCommand only
 * when the frame changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GameCore
{
    [Serializable]
    public class SpriteAnimation
    {
        public string name = "Default";

        public List<SpriteAnimationFrame> frames = new List<SpriteAnimationFrame>();

        public bool loop = true;

        public Action<SpriteAnimationFrame> processFrame;
        public Action<SpriteAnimationFrame, Command> invokeFrameCommand;
        public float timeOffset;
        private float m_duration;
        public string metaCode;
        
        private object _commands;
        public SpriteAnimationFrame currentFrame { get; private set; }

        public Sprite currentFrameSprite
        {
            get { return currentFrame == null ? null : currentFrame.sprite; }
        }

        public float time { get; set; }

        public float duration
        {
            get
            {
                // The duration is summed lazily, and a zero or negative total is summed again on
                // every read.
                if (m_duration <= 0)
                {
                    RefreshDuration();
                }

                return m_duration;
            }
        }

        public float normalizedTime
        {
            // For example, time 2.5 with duration 1 gives 0.5 / 1 = 0.5.
            get { return time % duration / duration; }
        }

        public List<Command> commands
        {
            // metaCode is parsed on first access, and the result is kept in _commands for later
            // reads.
            get { return (_commands ?? (_commands = Command.ParseMultiple(metaCode))) as List<Command>; }
        }

        public override string ToString()
        {
            return name;
        }

        public float GetDuration()
        {
            return duration;
        }

        public void SetFrames(IList<SpriteAnimationFrame> frames)
        {
            // Null entries are dropped here, so the duration sum and the frame scan read
            // frame.duration without null checks.
            this.frames = frames.Where(x => x != null).ToList();

            RefreshDuration();
        }

        public void RefreshDuration()
        {
            m_duration = frames != null ? frames.Sum(x => x.duration) : 0;
        }

        public SpriteAnimation Clone()
        {
            var clone = new SpriteAnimation();
            clone.name = this.name;
            // The clone shares this frames list instead of copying it, and the callbacks,
            // timeOffset and metaCode are not carried over.
            clone.frames = this.frames;
            clone.loop = this.loop;
            clone.time = this.time;
            return clone;
        }

        public void Reset()
        {
            time = 0;
            currentFrame = null;
            ClearCache();
        }

        public void Update(float deltaTime)
        {
            if (frames == null || frames.Count == 0) return;

            SetTime(time + deltaTime);
        }

        public void SetTime(float t)
        {
            if (frames == null || frames.Count == 0) return;

            time = t;
            float animTime = time + timeOffset;
            float currentTime = Mathf.Repeat(animTime, duration);
            if (!loop)
            {
                // loop = false
                currentTime = Mathf.Clamp(animTime, 0, duration);
            }

            // The cached index only moves forward, so any step backwards, such as a loop wrapping
            // around or a smaller t, restarts the scan at the first frame.
            if (currentTime < lastTimeInAnim)
            {
                ClearCache(); // rollback, reset iterator index on list
            }

            float totalTime = frameEndTimeCache;
            for (int i = frameIndexCache; i < frames.Count; i++)
            {
                SpriteAnimationFrame frame = frames[i];
                totalTime += frame.duration;
                // The small tolerance keeps a position lying exactly on a frame's end on that
                // frame despite rounding in the sum. With two frames of 0.5 and currentTime 0.7,
                // the first frame ends at 0.5, which is too early, so the second frame (ending at
                // 1.0) is chosen.
                if (totalTime + 0.0001f >= currentTime)
                {
                    var newFrame = frame;
                    var beforeFrame = currentFrame;
                    currentFrame = newFrame;
                    if (processFrame != null)
                    {
                        processFrame.Invoke(frame);
                    }

                    if (currentFrame != beforeFrame)
                    {
                        InvokeCommands(frame);
                    }

                    // This stores the chosen frame's start time, not its end, so the next scan
                    // resumes at index i and adds this frame's duration again.
                    frameEndTimeCache = totalTime - frame.duration;
                    frameIndexCache = i;
                    break;
                }
            }

            lastTimeInAnim = currentTime;
        }

        private void ClearCache()
        {
            // init cache
            frameEndTimeCache = 0f;
            frameIndexCache = 0;
        }

        private void InvokeCommands(SpriteAnimationFrame frame)
        {
            if (invokeFrameCommand == null || frame.commands == null) return;

            for (var i = 0; i < frame.commands.Count; i++)
            {
                var command = frame.commands[i];
                invokeFrameCommand.Invoke(frame, command);
            }
        }

        private float frameEndTimeCache;
        private int frameIndexCache;
        private float lastTimeInAnim;
    }
}
