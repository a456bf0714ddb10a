/*
 * Pops up short pooled text messages that rise, fade in, hold, fade out and recycle themselves.
 * Show spawns a strip under the UI canvas, resets it and raises the offset of every strip still
 * alive, so older messages sit higher. LateUpdate eases each strip toward its target height and
 * applies the alpha curve. It measures time unscaled, so a zero time scale does not freeze it.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
namespace GameCore {
    public class UIMessageStrip : AgsBehaviour {
        /// <summary>
        /// Strips still alive, in the order shown; used only to stack offsets.
        /// </summary>
        private static List<UIMessageStrip> strips = new();

        private TMP_Text _text;
        public TMP_Text text => this.FindChildOrAddComponent(ref _text);

        private CanvasGroup _canvasGroup;
        public CanvasGroup canvasGroup => this.GetComponent(ref _canvasGroup);

        public RectTransform rectTransform => transform as RectTransform;
        public static float duration = 4.0f;
        public AnimationCurve alphaCurve = new AnimationCurve() {
            keys = new Keyframe[]{
                new Keyframe(0.0f, 0.0f),
                new Keyframe(0.1f, 1.0f),
                new Keyframe(0.5f, 1.0f),
                new Keyframe(1.0f, 0.0f),
            }
        };

        float enabledTime;
        float offset;
        float? showTime;
        private void OnEnable() {
            enabledTime = Time.unscaledTime;
            showTime = null;
        }

        public void SetText(string t) {
            text.SetText(t);
        }

        private void LateUpdate() {
            var t = Time.unscaledTime - enabledTime;
            // Normalizes elapsed time so that 1 means the display time has passed.
            t /= showTime ?? duration;
            // Target y is the eased curve times 50 plus 20 per newer strip, so offset 2 adds 40.
            // Lerping at rate 12 per second smooths the jump when offsets change.
            rectTransform.anchoredPosition = Vector2.Lerp(rectTransform.anchoredPosition, new Vector2(0.0f, AnimationCurves.easeInOut.Evaluate(t) * 50.0f + 20.0f * offset), Time.unscaledDeltaTime * 12.0f);
            canvasGroup.alpha = alphaCurve.Evaluate(t);
            // The alpha curve's last key is 0 at t = 1, but recycling waits for t = 5, which is 20
            // seconds at the default 4-second duration.
            if (t >= 5) {
                Singleton<PoolManager>.Instance.Recycle(transform);
                strips.Remove(this);
            }
        }

        public static UIMessageStrip Show(string message, float normalizedPosX = 0.5f) {
            var m = PoolManagerUtil.Spawn(Util.assetManager.UIEffect.Get("uiMessageStrip")?.transform, Util.player.uiRoot.uiCanvasRectTransform)
                .GetOrAddComponent<UIMessageStrip>();

            m.rectTransform.anchorMin = m.rectTransform.anchorMin.SetX(normalizedPosX);
            m.rectTransform.anchorMax = m.rectTransform.anchorMax.SetX(normalizedPosX);

            m.transform.SetAsLastSibling();
            m.SetText(message);
            m.rectTransform.anchoredPosition = Vector3.zero;
            m.offset = 0.0f;
            strips.Foreach(x => x.offset++);
            strips.Add(m);

            Util.PlaySound(SoundIds.uiMessageStrip);
            return m;
        }

        /// <summary>
        /// showTime: 这条消息显示的秒数 (代替 duration)
        /// </summary>
        public static UIMessageStrip Show(string message, float showTime, float normalizedPosX = 0.5f) {
            var m = Show(message, normalizedPosX);
            // OnEnable clears showTime when the strip is spawned, so it must be set after the base
            // Show.
            m.showTime = showTime;
            return m;
        }
    }
}
