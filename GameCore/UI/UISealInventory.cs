/*
 * Shows the seal-type items of an inventory in a paged grid for the ending. Open points the
 * panel's item group at this overlay's detail panel and page turner, allows locked and
 * undiscovered entries, and keeps only slots whose item is of the seal type. It then enlarges the
 * slot backgrounds after every refresh and plays the slot show animation. inventory and bgStyle
 * pass straight through to the inventory panel.
 */
using Febucci.UI;
using UnityEngine;
using UnityEngine.UI;


namespace GameCore
{
	/// <summary>
	/// 用于结局的咒印图鉴 UI
	/// </summary>
	public class UISealInventory : UIOverlay
	{
		public UIInventoryPanel uiInventoryPanel => this.FindChildOrAddComponent(ref _uiInventoryPanel, "uiInventoryPanel");
		public UIInventoryItemDetail uiItemDetail => this.FindChildOrAddComponent(ref _uiItemDetail, "uiItemDetail");
		public UIPageTurner uiPageTurner => this.FindChildOrAddComponent(ref _uiPageTurner, "uiPageTurner");
		public Button closeButton => this.FindChild(ref _closeButton, "closeButton");

		[SerializeField] UIInventoryPanel _uiInventoryPanel;
		[SerializeField] UIInventoryItemDetail _uiItemDetail;
		[SerializeField] UIPageTurner _uiPageTurner;
		[SerializeField] Button _closeButton;

		public int bgStyle
		{
			get => uiInventoryPanel.bgStyle;
			set => uiInventoryPanel.bgStyle = value;
		}

		protected override void Start()
		{
			base.Start();
			// Bound in Start with the UI cancel action as shortcut, so cancel closes the overlay
			// with its transition.
			closeButton.Bind(LocalizationUtil.Localize("关闭"), Util.inputManager.uiCancelAction, () => CloseWithTransition());
		}

		public Inventory inventory
		{
			get => uiInventoryPanel.inventory;
			set => uiInventoryPanel.inventory = value;
		}

		public override void Open()
		{
			base.Open();

			uiInventoryPanel.titleText?.SetText(LocalizationUtil.Localize("咒印"));

			uiItemDetail.allowShortcutSelect = true;

			var group = uiInventoryPanel.uiInventoryItemGroup;
			group.uiItemDetail = uiItemDetail;
			group.uiPageTurner = uiPageTurner;
			group.allowLockedAndUndiscovered = true;
			group.useGridLayoutGroup = true;
			// Null slots or slots without an item are filtered out.
			group.filterSlot = slot => slot?.item?.IsType(ConfigIds.type_Seal) == true;
			group.onRefresh.SetListener(() =>
			{
				group.uiSlots.Foreach(kv =>
				{
					// Runs on every refresh, scaling each slot background to 1.2 times its normal
					// size.
					kv.Value.slotBgImage.transform.localScale = Vector3.one * 1.2f;
				});
			});
			uiPageTurner.allowShortcut = true;
			uiPageTurner.allowNavigation = false;

			// Assigns the panel's own inventory back to it, after the group settings above are in
			// place.
			uiInventoryPanel.inventory = inventory;
			group.PlayUISlotsShowAnim();
		}
	}
}
