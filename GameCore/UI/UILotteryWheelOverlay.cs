/*
 * Shows a lottery wheel in an overlay that closes when the submit action fires or the overlay's
 * own button is clicked. Setup turns each tuple of icon, count text, color and weight into one
 * wheel segment. It tells the wheel which segment to land on and fills one prefab copy per entry
 * with the icon and the count.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
namespace GameCore {
    public class UILotteryWheelOverlay : UIOverlay {
        private RectTransform _panel;
        public RectTransform panel => this.FindChild(ref _panel);

        private Button _closeButton;
        public Button closeButton => this.GetComponent(ref _closeButton);

        private UILotteryWheel _uiLotteryWheel;
        public UILotteryWheel uiLotteryWheel => this.panel.FindChild(ref _uiLotteryWheel);

        private RectTransform _itemGroup;
        public RectTransform itemGroup => this.uiLotteryWheel.FindChild(ref _itemGroup);

        private RectTransform _itemPrefab;
        public RectTransform itemPrefab => this.itemGroup.FindChild(ref _itemPrefab);

        public System.Action onClose;

        protected override void Awake() {
            base.Awake();
            closeButton.Bind(act: Util.inputManager.uiSubmitAction, action: () => CloseWithAnimation());
        }

        public override void Close() {
            base.Close();
            onClose?.Invoke();
        }

        /// <summary>
        /// winIndex is an index into items, which keep their order as segments.
        /// </summary>
        public void Setup((Sprite, string, Color, float)[] items, int winIndex) {
            this.uiLotteryWheel.segments = items.Select(x => new UILotteryWheel.WheelSegment {
                weight = x.Item4,
                color = x.Item3,
            }).ToList();
            this.uiLotteryWheel.autoPlayTargetSegment = winIndex;
            // Icon and count are looked up by child name; color and weight are used only for the
            // segments.
            itemPrefab.RefreshElements(items.Length, itemGroup, (e, i) => {
                var (icon, count, color, weight) = items[i];
                e.FindChild<Image>("icon")
                    ?.SetSprite(icon);
                e.FindChild<TMP_Text>("countText")
                    ?.SetText(count);
            });
        }
    }
}
