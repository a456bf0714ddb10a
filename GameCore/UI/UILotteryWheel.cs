/*
 * Animates a weighted prize wheel and reports which segment it was sent to. The segment list feeds
 * both a radial graphic and a radial layout group through RefreshWheel, so slice sizes and item
 * positions follow the same weights. Spin, SpinTimeline and auto play each build a SpinData record
 * with GenerateSpinData. A coroutine then drives EvaluateAtTime from 0 to 1, which writes the
 * unwrapped angle to currentRotation and a 0 to 360 angle to the transform. The isSpinning flag,
 * set by that coroutine, blocks new spins, auto play ticks and SetRotation until the animation
 * ends.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    [RequireComponent(typeof(RectTransform))]
    public class UILotteryWheel : MonoBehaviour
    {
        /// <summary>
        /// Weights are relative: angles and random odds both divide each weight by the sum of all
        /// weights, so weights 1 and 3 give a quarter and three quarters of the wheel.
        /// </summary>
        [Serializable]
        public class WheelSegment
        {
            [Tooltip("Weight of this segment (higher = more likely)")]
            public float weight = 1f;
            
            [Tooltip("Color of this segment")]
            public Color color = Color.white;
        }

        /// <summary>
        /// Snapshot of one planned spin; the animation coroutine reads its duration and curve
        /// instead of the live inspector fields, so changing spinDuration or spinCurve mid-spin
        /// does not alter a running animation.
        /// </summary>
        [Serializable]
        private class SpinData
        {
            /// <summary>
            /// Unwrapped angles in degrees; endRotation includes the full extra turns, so it can
            /// exceed 360 many times over.
            /// </summary>
            public float startRotation;
            public float endRotation;
            public float duration;
            public int targetSegmentIndex;
            public AnimationCurve curve;

            public SpinData(float start, float end, float dur, int target, AnimationCurve animCurve)
            {
                startRotation = start;
                endRotation = end;
                duration = dur;
                targetSegmentIndex = target;
                // Copying the keys keeps the stored curve separate from spinCurve, so later edits
                // to spinCurve do not reach this spin.
                curve = new AnimationCurve(animCurve.keys); // Copy curve
            }
        }

        [Header("Editor Preview")]
        [Tooltip("Preview animation time (0-1)")]
        [Range(0f, 1f)]
        public float previewTime = 0f;
        
        [Header("Wheel Settings")]
        [Tooltip("Wheel segments data")]
        public List<WheelSegment> segments = new List<WheelSegment>();
        
        [Header("Spin Settings")]
        public float spinDuration = 3f;
        public int rotateCount = 4; // Number of full rotations
        [Tooltip("Spin animation curve")]
        public AnimationCurve spinCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        
        [Header("Auto Play Settings")]
        [Tooltip("Enable automatic spinning")]
        public bool enableAutoPlay = false;
        
        [Tooltip("Target segment for auto play (-1 for random)")]
        public int autoPlayTargetSegment = -1;
        
        [Tooltip("Wheel background graphic component")]
        public UIRadialGraphic wheelGraphic;
        
        [Tooltip("Layout group for segment items")]
        public UIRadialLayoutGroup itemLayout;
        
        public RectTransform wheelTransform;
        
        private bool isSpinning = false;
        /// <summary>
        /// Unwrapped rotation in degrees, kept across spins; the next spin starts from it and
        /// GetCurrentPointedSegment reads it, while only its remainder modulo 360 is applied to the
        /// transform.
        /// </summary>
        private float currentRotation = 0f;
        
        // Timeline spin data
        private SpinData currentSpinData;
        /// <summary>
        /// Stays true after a spin finishes, so TryGetSpinData keeps returning the last spin; only
        /// ResetWheel, or GenerateSpinData on an empty segment list, clears it.
        /// </summary>
        private bool hasValidSpinData = false;
        
        // Auto play data
        private float autoPlayTimer = 0f;
        private bool autoPlayActive = false;
        /// <summary>
        /// Set by the auto play spin's completion callback; StartAutoPlay clears it only when auto
        /// play was inactive, so a repeated call while active cannot grant a second spin.
        /// </summary>
        private bool autoPlayHasPlayed = false; // Tracks whether auto play has been used
        
        // Events
        public Action<int> OnSpinComplete;
        /// <summary>
        /// OnSpinStart fires when the animation coroutine begins; OnSpinComplete receives the
        /// planned target index after the final frame, not a value measured by
        /// GetCurrentPointedSegment.
        /// </summary>
        public Action OnSpinStart;
        
        void Awake()
        {
            if (wheelTransform == null)
            {
                // RequireComponent guarantees a RectTransform, so this cast yields the object's
                // own transform when none was assigned.
                wheelTransform = transform as RectTransform;
            }

            InitializeWheel();
        }

        void Start()
        {
            RefreshWheel();
            
            // Start auto play if enabled (only in play mode)
            if (enableAutoPlay && Application.isPlaying)
            {
                StartAutoPlay();
            }
        }
        
        void Update()
        {
            // Handle auto play (only in play mode)
            if (Application.isPlaying && autoPlayActive && enableAutoPlay)
            {
                UpdateAutoPlay();
            }
        }

        /// <summary>
        /// Falls back to components on this same GameObject; either reference may stay null, and
        /// the update methods then skip that part of the refresh.
        /// </summary>
        private void InitializeWheel()
        {
            if (wheelGraphic == null)
            {
                wheelGraphic = GetComponent<UIRadialGraphic>();
            }
            
            if (itemLayout == null)
            {
                itemLayout = GetComponent<UIRadialLayoutGroup>();
            }
        }

        public void RefreshWheel()
        {
            if (segments == null || segments.Count == 0) return;

            UpdateWheelGraphic();
            UpdateItemLayout();
        }
        
        private void UpdateWheelGraphic()
        {
            if (wheelGraphic == null) return;
            
            // Weights and colors are rebuilt in segment order, keeping both lists index-aligned
            // with segments, before the graphic is marked vertex-dirty so it redraws with them.
            wheelGraphic.weights.Clear();
            wheelGraphic.sliceColors.Clear();
            
            foreach (var segment in segments)
            {
                wheelGraphic.weights.Add(segment.weight);
                wheelGraphic.sliceColors.Add(segment.color);
            }
            
            wheelGraphic.SetVerticesDirty();
        }
        
        private void UpdateItemLayout()
        {
            if (itemLayout == null) return;
            
            // Only weights are passed; the layout keeps its own startAngle and clockwise settings.
            // Both calls below end in the same Arrange in UIRadialLayoutGroup, which repositions
            // children now instead of waiting for a layout rebuild.
            itemLayout.weights.Clear();
            
            foreach (var segment in segments)
            {
                itemLayout.weights.Add(segment.weight);
            }
            
            itemLayout.SetLayoutHorizontal();
            itemLayout.SetLayoutVertical();
        }
        
        public void StartAutoPlay()
        {
            if (!enableAutoPlay || isSpinning)
            {
                return;
            }
            
            // Only reset the played flag if this is a fresh start, not a continuation
            if (!autoPlayActive)
            {
                autoPlayHasPlayed = false;
            }
            
            autoPlayActive = true;
            // A timer of 0 makes the first UpdateAutoPlay call start the spin at once.
            autoPlayTimer = 0f;
        }
        
        public void StopAutoPlay()
        {
            autoPlayActive = false;
            autoPlayTimer = 0f;
            autoPlayHasPlayed = false; // Reset the played flag
        }
        
        /// <summary>
        /// Stopping first clears autoPlayActive and autoPlayHasPlayed, so the following start
        /// grants a fresh single spin; it still does nothing while a spin is running or auto play
        /// is disabled.
        /// </summary>
        public void RestartAutoPlay()
        {
            StopAutoPlay();
            StartAutoPlay();
        }
        
        private void UpdateAutoPlay()
        {
            if (!autoPlayActive || isSpinning)
            {
                return;
            }
            
            // Check if auto play has already been used
            if (autoPlayHasPlayed)
            {
                // Stop auto play immediately after it has been used
                autoPlayActive = false;
                return;
            }
            
            // The timer only counts down from the 0 set by StartAutoPlay, so the check below
            // passes on the first frame.
            autoPlayTimer -= Time.deltaTime;
            
            if (autoPlayTimer <= 0f)
            {
                // Passing a non-null callback keeps SpinTimeline from calling StopAutoPlay; the
                // callback then sets both flags, so the Update gate stops calling this method.
                SpinTimeline(autoPlayTargetSegment, (result) => 
                {
                    // Mark as played after spin completes
                    autoPlayHasPlayed = true;
                    // Stop auto play immediately after use
                    autoPlayActive = false;
                });
            }
        }

        /// <summary>
        /// Unlike SpinTimeline, a manual Spin stops any active auto play and takes no completion
        /// callback; OnSpinComplete is its only result signal.
        /// </summary>
        public void Spin(int targetSegmentIndex = -1)
        {
            if (isSpinning) return;
            if (segments == null || segments.Count == 0)
            {
                Debug.LogWarning("No segments defined for lottery wheel!");
                return;
            }
            
            // Stop auto play when manually spinning
            if (autoPlayActive)
            {
                StopAutoPlay();
            }

            // StartCoroutine runs SpinCoroutine up to its first yield right away, so spin data is
            // generated and isSpinning is set before this call returns.
            StartCoroutine(SpinCoroutine(targetSegmentIndex));
        }
        
        public void SpinTimeline(int targetSegmentIndex = -1, Action<int> onComplete = null)
        {
            if (isSpinning) return;
            if (segments == null || segments.Count == 0)
            {
                Debug.LogWarning("No segments defined for lottery wheel!");
                return;
            }
            
            // Stop auto play when manually spinning (unless it's called from auto play)
            if (autoPlayActive && onComplete == null)
            {
                StopAutoPlay();
            }

            // Generate spin data
            GenerateSpinData(targetSegmentIndex);
            
            // Start timeline animation
            StartTimelineAnimation(onComplete);
        }

        private void GenerateSpinData(int targetSegmentIndex)
        {
            if (segments == null || segments.Count == 0)
            {
                hasValidSpinData = false;
                return;
            }

            // An index outside 0 to Count-1, including the default -1, falls back to a weighted
            // random pick.
            int finalTarget = targetSegmentIndex >= 0 && targetSegmentIndex < segments.Count
                ? targetSegmentIndex
                : GetRandomSegmentIndex();

            float targetAngle = CalculateSegmentAngle(finalTarget);

            if (!float.IsFinite(targetAngle))
            {
                targetAngle = 0f;
            }

            // Example: rotateCount 4 and targetAngle 225 give 1665 degrees of travel beyond the
            // last whole turn.
            float extraRotation = rotateCount * 360f + targetAngle;

            // A non-positive or non-finite duration is written back to the public field as 2
            // seconds, so the replacement persists for later spins too.
            if (spinDuration <= 0f || !float.IsFinite(spinDuration))
            {
                spinDuration = 2f;
            }

            float startRotation = currentRotation;
            // Subtracting the remainder rewinds to the last whole turn before adding the travel,
            // so the end lands on targetAngle modulo 360. Example: start 400, remainder 40, travel
            // 1665 give end 2025, which is 225 modulo 360.
            float endRotation = startRotation - (startRotation % 360f) + extraRotation;

            if (!float.IsFinite(startRotation))
            {
                startRotation = 0f;
            }

            if (!float.IsFinite(endRotation))
            {
                endRotation = 360f;
            }

            // Use default curve if spinCurve is null or invalid
            AnimationCurve curveToUse = (spinCurve != null && spinCurve.keys.Length > 0) 
                ? spinCurve 
                : AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

            // The record replaces any previous one; TimelineAnimationCoroutine reads
            // currentSpinData on every frame.
            currentSpinData = new SpinData(startRotation, endRotation, spinDuration, finalTarget, curveToUse);
            hasValidSpinData = true;
        }

        /// <summary>
        /// Evaluate rotation at specific time (for editor preview)
        /// </summary>
        public void EvaluateAtTime(float normalizedTime)
        {
            // Try to regenerate spin data if invalid
            if (!hasValidSpinData || currentSpinData == null)
            {
                // With no stored spin, as in edit mode or after ResetWheel, a random-target spin
                // is generated so previewing has something to evaluate; with no segments nothing
                // is generated and the method returns below.
                GenerateSpinData(-1);
            }

            if (currentSpinData == null || currentSpinData.curve == null)
            {
                return;
            }

            normalizedTime = Mathf.Clamp01(normalizedTime);
            // The curve maps time to progress; Mathf.Lerp clamps progress to 0..1, so a curve that
            // overshoots does not carry the wheel past endRotation.
            float curveValue = currentSpinData.curve.Evaluate(normalizedTime);

            if (!float.IsFinite(curveValue))
            {
                curveValue = 0f;
            }

            currentRotation = Mathf.Lerp(currentSpinData.startRotation, currentSpinData.endRotation, curveValue);

            if (!float.IsFinite(currentRotation))
            {
                currentRotation = 0f;
            }

            // Normalize rotation for angle calculation (0-360)
            float normalizedRotation = currentRotation % 360f;
            // The C# remainder keeps the sign of the dividend, so -30 % 360 is -30 and is shifted
            // to 330 here.
            if (normalizedRotation < 0f)
            {
                normalizedRotation += 360f;
            }

            if (!float.IsFinite(normalizedRotation))
            {
                normalizedRotation = 0f;
            }

            // Apply rotation after ensuring values are clamped and safe
            if (wheelTransform != null)
            {
                // This sets world rotation, so a rotated parent does not add to the wheel's angle.
                wheelTransform.rotation = Quaternion.Euler(0, 0, normalizedRotation);
            }
        }

        private void StartTimelineAnimation(Action<int> onComplete)
        {
            StartCoroutine(TimelineAnimationCoroutine(onComplete));
        }

        private System.Collections.IEnumerator TimelineAnimationCoroutine(Action<int> onComplete)
        {
            // Setting the flag before the first yield makes the guards in Spin and SpinTimeline
            // hold from the moment the coroutine starts.
            isSpinning = true;
            OnSpinStart?.Invoke();

            float elapsedTime = 0f;
            // Time.deltaTime makes the spin frame-rate independent; the last in-loop frame can
            // pass a normalized time above 1, which EvaluateAtTime clamps.
            while (elapsedTime < currentSpinData.duration)
            {
                elapsedTime += Time.deltaTime;
                
                float normalizedTime = elapsedTime / currentSpinData.duration;
                EvaluateAtTime(normalizedTime);

                yield return null;
            }

            // Ensure final state
            EvaluateAtTime(1f);
            
            // Cleared before the callbacks so a handler can start another spin straight away;
            // OnSpinComplete fires before the per-call onComplete.
            isSpinning = false;
            
            // Notify completion
            OnSpinComplete?.Invoke(currentSpinData.targetSegmentIndex);
            onComplete?.Invoke(currentSpinData.targetSegmentIndex);
        }

        private System.Collections.IEnumerator SpinCoroutine(int targetSegmentIndex)
        {
            // Generate spin data and use timeline animation
            GenerateSpinData(targetSegmentIndex);
            // Waiting on the nested coroutine keeps SpinCoroutine alive until the animation ends;
            // StopSpin's StopAllCoroutines ends both.
            yield return StartCoroutine(TimelineAnimationCoroutine(null));
        }
        
        /// <summary>
        /// Cumulative-weight pick: with weights 1 and 3 the total is 4, a roll of 0.8 stops at
        /// index 0 and 2.5 at index 1, giving odds of one in four and three in four.
        /// </summary>
        private int GetRandomSegmentIndex()
        {
            float totalWeight = 0f;
            foreach (var segment in segments)
            {
                totalWeight += segment.weight;
            }
            
            // The float Random.Range includes both ends, so a roll equal to the total still
            // matches the last segment through the <= test, and the final return covers rounding
            // in the running sum. If all weights are 0 the roll is 0 and index 0 is returned.
            float randomValue = UnityEngine.Random.Range(0f, totalWeight);
            float currentWeight = 0f;
            
            for (int i = 0; i < segments.Count; i++)
            {
                currentWeight += segments[i].weight;
                if (randomValue <= currentWeight)
                {
                    return i;
                }
            }
            
            // Fallback
            return segments.Count - 1;
        }
        
        /// <summary>
        /// Returns the wheel rotation that puts a segment's center under a pointer at 90 degrees.
        /// It starts at the graphic's startAngle, steps by each earlier segment's share of 360
        /// (negative when clockwise), adds half the target's share, then negates and adds 90.
        /// Example: startAngle 0, clockwise, weights 1,1,2, target 1: center at -135, result 225.
        /// </summary>
        private float CalculateSegmentAngle(int segmentIndex)
        {
            if (segments == null || segmentIndex < 0 || segmentIndex >= segments.Count)
                return 0f;
                
            // Calculate total weight
            float totalWeight = 0f;
            foreach (var segment in segments)
            {
                totalWeight += segment.weight;
            }
            
            // Without a graphic, startAngle 0 and clockwise are assumed; GetCurrentPointedSegment
            // uses the same defaults, so both agree.
            float currentAngle = wheelGraphic?.startAngle ?? 0f;
            float direction = (wheelGraphic?.clockwise ?? true) ? -1f : 1f;
            
            // Accumulate angles up to the target segment
            for (int i = 0; i < segmentIndex; i++)
            {
                float segmentAngle = 360f * (segments[i].weight / totalWeight);
                currentAngle += direction * segmentAngle;
            }
            
            // Add half of the target segment's angle to get to its center
            float targetSegmentAngle = 360f * (segments[segmentIndex].weight / totalWeight);
            currentAngle += direction * targetSegmentAngle / 2f;
            
            // Convert to wheel rotation (pointer at top, 90 degrees offset)
            // The wheel needs to rotate so that the target segment's center aligns with the top
            return -currentAngle + 90f;
        }
        
        /// <summary>
        /// Stops every coroutine on this component, so an interrupted spin raises neither
        /// OnSpinComplete nor its onComplete callback, and currentRotation stays at the last
        /// evaluated frame. Auto play flags are left as they were.
        /// </summary>
        public void StopSpin()
        {
            StopAllCoroutines();
            isSpinning = false;
        }
        
        /// <summary>
        /// The layout pairs weights with its child items by index, so adding or removing a segment
        /// does not add or remove a child item.
        /// </summary>
        public void AddSegment(WheelSegment segment)
        {
            if (segments == null)
            {
                segments = new List<WheelSegment>();
            }
            
            segments.Add(segment);
            RefreshWheel();
        }
        
        public void RemoveSegment(int index)
        {
            if (segments == null || index < 0 || index >= segments.Count) return;
            
            segments.RemoveAt(index);
            RefreshWheel();
        }
        
        public void ClearSegments()
        {
            if (segments == null) return;
            
            segments.Clear();
            RefreshWheel();
        }
        
        /// <summary>
        /// Inverse of CalculateSegmentAngle: converts the unwrapped rotation into the pointer's
        /// angle in the wheel's own frame, then walks the segments from startAngle in the same
        /// direction to find the arc containing it. Returns -1 with no segments.
        /// </summary>
        public int GetCurrentPointedSegment()
        {
            if (segments == null || segments.Count == 0) return -1;
            
            // Calculate pointer angle (top of wheel, 90 degrees in wheel coordinate system)
            float normalizedRotation = (90f - currentRotation) % 360f;
            // Example: currentRotation 225 gives (90 - 225) % 360 = -135, shifted to 225.
            if (normalizedRotation < 0) normalizedRotation += 360f;
            
            // Check which segment contains this angle
            float totalWeight = 0f;
            foreach (var segment in segments)
            {
                totalWeight += segment.weight;
            }
            
            float currentAngle = wheelGraphic?.startAngle ?? 0f;
            float direction = (wheelGraphic?.clockwise ?? true) ? -1f : 1f;
            
            currentAngle = currentAngle % 360f;
            if (currentAngle < 0) currentAngle += 360f;
            
            // Continuing the clockwise 1,1,2 example: segment 0 runs from 0 down to 270 across the
            // wrap and misses 225; segment 1 runs from 270 down to 180 and contains it, so index 1
            // is returned.
            for (int i = 0; i < segments.Count; i++)
            {
                float segmentAngle = 360f * (segments[i].weight / totalWeight);
                float nextAngle = (currentAngle + direction * segmentAngle) % 360f;
                if (nextAngle < 0) nextAngle += 360f;
                
                // Check if pointer angle is within this segment
                bool isInSegment = false;
                
                // Arcs in both directions include their starting edge and exclude their ending
                // edge, so a pointer exactly on a shared edge is credited to the segment that
                // begins there.
                if (direction > 0) // Counter-clockwise
                {
                    if (currentAngle <= nextAngle)
                    {
                        isInSegment = normalizedRotation >= currentAngle && normalizedRotation < nextAngle;
                    }
                    else // Crosses 0/360 boundary
                    {
                        isInSegment = normalizedRotation >= currentAngle || normalizedRotation < nextAngle;
                    }
                }
                else // Clockwise
                {
                    if (currentAngle >= nextAngle)
                    {
                        isInSegment = normalizedRotation <= currentAngle && normalizedRotation > nextAngle;
                    }
                    else // Crosses 0/360 boundary
                    {
                        isInSegment = normalizedRotation <= currentAngle || normalizedRotation > nextAngle;
                    }
                }
                
                if (isInSegment)
                {
                    return i;
                }
                
                currentAngle = nextAngle;
            }
            
            // Reached when no arc matches, such as when the weights sum to 0 and every angle
            // becomes NaN, so all comparisons fail.
            return 0; // Fallback
        }
        
        // Properties
        public bool IsSpinning => isSpinning;
        public bool IsAutoPlaying => autoPlayActive;
        public float CurrentRotation => currentRotation;
        
        /// <summary>
        /// Set wheel rotation manually (for point-based rotation systems)
        /// </summary>
        /// <param name="angle">Target rotation angle in degrees</param>
        public void SetRotation(float angle)
        {
            // Ignored during a spin; otherwise the raw angle becomes currentRotation, which the
            // next spin starts from and GetCurrentPointedSegment reads. Stored spin data is left
            // as is.
            if (isSpinning) return; // Don't interfere during spin
            
            currentRotation = angle;
            
            // Normalize angle for visual display
            float normalizedRotation = currentRotation % 360f;
            if (normalizedRotation < 0f)
            {
                normalizedRotation += 360f;
            }
            
            // Apply rotation only
            if (wheelTransform != null)
            {
                wheelTransform.rotation = Quaternion.Euler(0, 0, normalizedRotation);
            }
        }
        
        /// <summary>
        /// Reset wheel to initial state
        /// </summary>
        public void ResetWheel()
        {
            // With spin data marked invalid, the next EvaluateAtTime call generates a new
            // random-target spin starting from 0.
            StopSpin();
            currentRotation = 0f;
            hasValidSpinData = false;
            
            // Reset visual rotation
            if (wheelTransform != null)
            {
                wheelTransform.rotation = Quaternion.identity;
            }
        }
        
        /// <summary>
        /// Get current spin data (for external animation)
        /// </summary>
        public bool TryGetSpinData(out float startRot, out float endRot, out float duration, out int targetIndex)
        {
            // Reports the most recently generated spin even after it has finished or been stopped;
            // the outputs are zero and -1 when none is valid.
            if (hasValidSpinData && currentSpinData != null)
            {
                startRot = currentSpinData.startRotation;
                endRot = currentSpinData.endRotation;
                duration = currentSpinData.duration;
                targetIndex = currentSpinData.targetSegmentIndex;
                return true;
            }
            
            startRot = endRot = duration = 0f;
            targetIndex = -1;
            return false;
        }
    }
}
