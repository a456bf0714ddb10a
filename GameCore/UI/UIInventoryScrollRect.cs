/*
 * Wraps an AgsScrollRect whose content holds a UIInventorySlotGroup. It hands that group the
 * scroll rect and re-raises the group's refresh as onRefresh. Awake also installs a late-update
 * routine that fades, moves and scales a range indicator around the selected slot's root owner
 * slot.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    public class UIInventoryScrollRect : AgsBehaviour
    {
        public AgsScrollRect scrollRect => this.GetComponent(ref this._scrollRect);
        public readonly AgsAction onRefresh = new AgsAction();
        public UIInventorySlotGroup uiInventoryItemGroup => this.scrollRect?.content?.FindChildOrAddComponent(ref this._uiInventoryItemGroup, "uiInventoryItemGroup");
        public RectTransform viewport => this.scrollRect.viewport;
        public Image uiSacrificeReceiveRange => this.scrollRect?.viewport.FindChild(ref this._uiSacrificeReceiveRange, "uiSacrificeReceiveRange");
        public VerticalLayoutGroup layoutGroup => this.scrollRect?.content?.GetComponent(ref this._layoutGroup);
        public RectOffset padding
        {
            // Without a layout group the getter returns a fresh RectOffset, but the setter needs
            // one to exist.
            get => this.layoutGroup?.padding ?? new RectOffset();
            set => this.layoutGroup.padding = value;
        }
        public UIInventorySlot draggingUIItem
        {
            get => this.uiInventoryItemGroup.draggingUIItem;
            set => this.uiInventoryItemGroup.draggingUIItem = value;
        }
        public TMP_Text titleText => this.scrollRect?.content?.FindChild(ref this._titleText, "titleText");
        private AgsScrollRect _scrollRect;
        private UIInventorySlotGroup _uiInventoryItemGroup;
        private Image _uiSacrificeReceiveRange;
        private VerticalLayoutGroup _layoutGroup;
        private TMP_Text _titleText;

        private void Awake()
        {
            this.uiInventoryItemGroup.scrollRect = this.scrollRect;
            uiInventoryItemGroup.onRefresh.AddListener(this.Refresh);
            this.InitUISacrificeReceiveRange();
        }

        /// <summary>
        /// Only runs when the viewport has a uiSacrificeReceiveRange child. The routine then runs
        /// every late update.
        /// </summary>
        private void InitUISacrificeReceiveRange()
        {
            if (this.uiSacrificeReceiveRange == null)
            {
                return;
            }
            this.SetLateUpdater(this.uiSacrificeReceiveRange, () =>
            {
                var draggingUIItem = this.uiInventoryItemGroup.selectedUISlot;
                var uiSacrificeReceiveRangeTrans = this.uiSacrificeReceiveRange.rectTransform;
                // While the slot's inventory is refreshing, the indicator is left exactly as it
                // was.
                if (draggingUIItem?.inventory?.isRefreshing == true)
                {
                    return;
                }
                var address = draggingUIItem?.item?.root?.ownerSlot?.ui;
                // With no owner slot UI for the root item, a zero scale hides the indicator.
                if (address == null)
                {
                    uiSacrificeReceiveRangeTrans.localScale = Vector3.zero;
                    return;
                }
                float sacrificeRange = (float)(address?.item?.equipRange ?? 0);
                var remixRangeColor = this.uiSacrificeReceiveRange.color;
                // Shown only for a positive equip range, a sealchain layout and a root that is a
                // connection root.
                bool isActive = sacrificeRange > 0 && this.uiInventoryItemGroup.isSealchainLayout && address?.item?.isConnectionRoot == true;
                // Alpha eases toward its target by 8×dt of the gap, about 13% per frame at 60 fps.
                remixRangeColor.a = Mathf.Lerp(remixRangeColor.a, isActive ? 1 : 0, Time.unscaledDeltaTime * 8);
                this.uiSacrificeReceiveRange.color = remixRangeColor;
                if (isActive)
                {
                    uiSacrificeReceiveRangeTrans.position = Vector3.Lerp(uiSacrificeReceiveRangeTrans.position, address.content.position, Time.unscaledDeltaTime * 20);
                    // Scale is 0.4 + 2×range, so range 1 gives 2.4. When inactive, position and
                    // scale keep their last values while alpha fades.
                    uiSacrificeReceiveRangeTrans.localScale = Vector3.one * (0.4f + sacrificeRange * 2);
                }
            });
        }

        public void SetUIItemDetail(UIInventoryItemDetail v)
        {
            this.uiInventoryItemGroup.uiItemDetail = v;
        }

        public void Refresh()
        {
            this.onRefresh?.Invoke();
        }
    }
}
