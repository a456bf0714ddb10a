/*
 * Shows the selected character's talent setup: portrait, level, talent points, and one button each
 * for the weapon, skill and armor slot types. Each button shows the selected item's icon or the
 * type's group icon. Clicking a button opens an item tree. Picking an item refreshes that button,
 * and closing the tree refreshes the whole panel. The confirm button forwards to onConfirm, which
 * the owning overlay assigns.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using static GameCore.LocalizationUtil;

namespace GameCore
{
	/// <summary>
	/// 角色初始物品配置面板
	/// </summary>

	public class UICharacterInitialInventoryPanel : AgsBehaviour
	{
		UIInventoryItemDetail _itemDetail;

		Button _confirmButton;
		RectTransform _buttonGroup;
		Button _weaponButton;
		Button _difficultyButton;
		Button _skillButton;
		Button _armorButton;
		Image _portraitImage;
		TMP_Text _titleText;
		TMP_Text _descriptionText;

		/// <summary>
		/// This is invoked by the confirm button and stays a no-op while unassigned.
		/// </summary>
		public Action onConfirm;

		public UIInventoryItemDetail itemDetail =>
			this.FindChildOrAddComponent(ref _itemDetail, AssetPaths.Hierarchy.itemDetail);

		public Button confirmButton => this.TryFindChild(ref _confirmButton, AssetPaths.Hierarchy.confirmButton);
		public RectTransform buttonGroup => this.TryFindChild(ref _buttonGroup, AssetPaths.Hierarchy.buttonGroup);
		/// <summary>
		/// The slot buttons are looked up under buttonGroup, not directly under the panel.
		/// </summary>
		public Button weaponButton => buttonGroup.TryFindChild(ref _weaponButton, AssetPaths.Hierarchy.weaponButton);

		public Button difficultyButton =>
			buttonGroup.TryFindChild(ref _difficultyButton, AssetPaths.Hierarchy.difficultyButton);

		public Button skillButton => buttonGroup.TryFindChild(ref _skillButton, AssetPaths.Hierarchy.skillButton);

		public Button armorButton => buttonGroup.TryFindChild(ref _armorButton, AssetPaths.Hierarchy.armorButton);

		public Image portraitImage => this.TryFindChild(ref _portraitImage, AssetPaths.Hierarchy.portraitImage);

		public TMP_Text titleText => this.TryFindChild(ref _titleText, AssetPaths.Hierarchy.titleText);

		public TMP_Text descriptionText =>
			this.TryFindChild(ref _descriptionText, AssetPaths.Hierarchy.descriptionText);

		public PlayerCharacter selectedCharacter => Util.playerCharacter;

		void Awake()
		{
			titleText.SetText(Localize("天赋"));
			UIFactory.Bind(confirmButton, Localize("确认"), () => Util.inputManager.uiCancelAction, () =>
			{
				onConfirm?.Invoke();
			});
			Refresh();
		}

		/// <summary>
		/// Binds one slot button from the character's talent data for typeId, and does nothing
		/// while no character is selected.
		/// </summary>
		void RefreshButton(Button button, string typeId, string buttonText, bool allowSelect)
		{
			var cha = selectedCharacter;
			if (cha == null)
			{
				return;
			}
			var talentGroup = cha.GetTalentInventory(typeId);
			var selId = cha.talentData.slotTypeIdToSelectedItemIdDict.TryGetValue(typeId);
			var selItem = Util.GetConfig(selId, false);
			var itemGroup = Util.GetConfig(typeId, true);
			var uiButton = UIFactory.Bind(button, buttonText, () =>
			{
				// Picking an item re-runs this method for this button only, while closing the tree
				// calls Refresh for the full panel.
				Util.OpenUIItemTree(cha, typeId, buttonText, allowSelect, sel =>
				{
					RefreshButton(button, typeId, buttonText, allowSelect);
				}, ui =>
				{
					ui.onClose += Refresh;
				});
			});
			// With no selected item for this type, the icon falls back to the type's group config.
			var icon = selItem?.icon ?? itemGroup.icon;
			// Types that disallow selection, such as skill in Refresh, always show the group icon.
			if (!allowSelect)
			{
				icon = itemGroup.icon;
			}
			uiButton.SetIcon(icon);
			// The button is hidden when the character has no slots of this type.
			uiButton.SetActive(talentGroup.slotCount > 0);
		}

		public void Refresh()
		{
			RefreshButton(weaponButton, ConfigIds.type_Weapon, Localize("初始武器"), true);
			RefreshButton(skillButton, ConfigIds.type_Skill, Localize("技能"), false);
			RefreshButton(armorButton, ConfigIds.type_Armor, Localize("初始防具"), true);
			portraitImage.sprite = selectedCharacter?.config?.portraitSpriteOrUnknown;
			// With level 5 and 3 points, this yields the level sprite tag and 等级:5, two spaces,
			// then the point sprite tag and 灵识点:3. The level is 0 without a character.
			descriptionText.SetText(
				Localize("{0}等级:{1}").TryFormat(BuiltinSpriteIds.ui_level.AddRichTagSpriteName(),
					selectedCharacter?.level ?? 0) + "  " + Localize("{0}灵识点:{1}").TryFormat(
					BuiltinSpriteIds.ui_talentPoint.AddRichTagSpriteName(),
					talentPoint));
		}

		/// <summary>
		/// This is zero when there is no character or no talent data.
		/// </summary>
		float talentPoint => selectedCharacter != null ? selectedCharacter?.talentData?.talentPoint ?? 0 : 0;
	}
}
