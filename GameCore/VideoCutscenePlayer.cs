/*
 * Plays a cutscene video while showing timed subtitles and tracking a hold-to-skip input. Start
 * subscribes to the player's started event, which launches a coroutine that polls the playback
 * time every frame while the video plays and chooses the subtitle to show. Update separately
 * accumulates how long the skip input has been held and drives the skip UI. The class only exposes
 * skipProgress and isFinished and never stops the video itself.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Febucci.UI;

namespace GameCore
{
    public class VideoCutscenePlayer : MonoBehaviour
    {
        [Serializable]
        public class Subtitle
        {
            public string text;
            public float startTime;
            public float endTime;
        }
        public VideoPlayer videoPlayer;
        public TMP_Text subtitleTextComp;
        public float disappearTime = 0.3f;
        public Subtitle[] subtitles;
        public TMP_Text skipTextComp;
        public Image skipProgressBar;
        public float skipHoldTimer { get; set; }
        public float skipHoldDuration = 1f;
        public RawImage videoRawImage;

        private TypewriterByCharacter typewriter;
        private bool hasTriggeredDisappear = false;

        /// <summary>
        /// The default skip check tests whether the left mouse button is held. A null delegate
        /// counts as not held.
        /// </summary>
        public Func<bool> checkSkipButton = () => Input.GetMouseButton(0);
        public Func<string, string> localize = s => s;

        /// <summary>
        /// This is true when there is no player or clip, within 0.1 seconds of the clip's end, or
        /// whenever the video is not playing, which includes before playback starts.
        /// </summary>
        public bool isFinished => videoPlayer == null || videoPlayer.clip == null || videoPlayer.time >= videoPlayer.clip.length - 0.1f || !videoPlayer.isPlaying;

        /// <summary>
        /// The ratio can exceed 1 while the input stays held, and only the progress bar clamps it.
        /// </summary>
        public float skipProgress => skipHoldTimer / skipHoldDuration;

        public void Playback()
        {
            if (videoPlayer != null)
            {
                // Rewinding before Play restarts the clip from its beginning.
                videoPlayer.time = 0;
                videoPlayer.Play();
            }
        }

        void Start()
        {
            if (videoPlayer != null)
            {
                videoPlayer.started += OnVideoStarted;
            }

            if (subtitleTextComp != null)
            {
                // Subtitles start blank, including the typewriter's text, so nothing shows before
                // the video starts.
                subtitleTextComp.text = null;

                typewriter = subtitleTextComp.GetComponent<TypewriterByCharacter>();

                if (typewriter != null)
                    typewriter.ShowText(null);
            }
        }

        void OnDestroy()
        {
            if (videoPlayer != null)
            {
                videoPlayer.started -= OnVideoStarted;
            }
        }

        void OnVideoStarted(VideoPlayer vp)
        {
            StartCoroutine(UpdateSubtitles());
        }

        void Update()
        {
            if (videoPlayer == null || !videoPlayer.isPlaying)
                return;

            // Unscaled time keeps the hold measurable while timeScale is 0. Releasing the input
            // resets the timer rather than pausing it.
            if (checkSkipButton?.Invoke() ?? false)
            {
                skipHoldTimer += Time.unscaledDeltaTime;
            }
            else
            {
                skipHoldTimer = 0;
            }

            UpdateSkipUI();
        }

        void UpdateSkipUI()
        {
            if (skipTextComp != null)
                skipTextComp.gameObject.SetActive(skipHoldTimer > 0);

            if (skipProgressBar != null)
            {
                skipProgressBar.gameObject.SetActive(skipHoldTimer > 0);
                skipProgressBar.fillAmount = Mathf.Clamp01(skipHoldTimer / skipHoldDuration);
            }
        }

        /// <summary>
        /// The loop ends once the video stops playing, leaving the last subtitle state on screen.
        /// </summary>
        IEnumerator UpdateSubtitles()
        {
            while (videoPlayer != null && videoPlayer.isPlaying)
            {
                double currentTime = videoPlayer.time;
                UpdateSubtitleDisplay(currentTime);
                yield return null;
            }
        }

        void UpdateSubtitleDisplay(double currentTime)
        {
            if (subtitleTextComp == null || subtitles == null)
                return;

            string text = string.Empty;

            // The first subtitle whose inclusive time window contains the current time wins. If no
            // window matches, the empty text clears the display.
            for (int i = 0; i < subtitles.Length; i++)
            {
                if (currentTime >= subtitles[i].startTime && currentTime <= subtitles[i].endTime)
                {
                    text = subtitles[i].text;

                    if (localize != null)
                    {
                        text = localize(text);
                    }

                    // The fade-out fires once per shown text. For example, with endTime 5 and
                    // disappearTime 0.3, it fires on the first frame at or after 4.7 seconds.
                    if (typewriter != null && !hasTriggeredDisappear)
                    {
                        var timeUntilEnd = subtitles[i].endTime - currentTime;

                        if (timeUntilEnd <= disappearTime)
                        {
                            typewriter.StartDisappearingText();
                            hasTriggeredDisappear = true;
                        }
                    }

                    break;
                }
            }

            if (typewriter != null)
            {
                // The comparison uses the localized text, so the typewriter restarts only when the
                // visible line changes, and that change also re-arms the fade-out.
                if (subtitleTextComp.text != text)
                {
                    typewriter.ShowText(text);
                    hasTriggeredDisappear = false;
                }
            }
            else
            {
                subtitleTextComp.text = text;
            }
        }
    }
}
