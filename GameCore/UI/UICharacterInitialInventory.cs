/*
 * Wraps the initial-inventory panel in an overlay. When the panel confirms, the overlay closes
 * with a transition, then rebuilds the player's initial items and saves app data.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace GameCore
{
	/// <summary>
	/// 角色初始物品配置
	/// </summary>
	public class UICharacterInitialInventory : UIOverlay
	{
		UICharacterInitialInventoryPanel _inventoryPanel;

		public UICharacterInitialInventoryPanel inventoryPanel =>
			this.FindChildOrAddComponent(ref _inventoryPanel, AssetPaths.Hierarchy.inventoryPanel);

		protected override void Awake()
		{
			base.Awake();

			inventoryPanel.onConfirm = () =>
			{
				//结束界面
				CloseWithTransition(() =>
				{
					// This runs only after the close transition has completed.
					Util.player.RecreateInitialItems();
					Util.app?.SaveData();
				});
			};
			inventoryPanel.Refresh();
		}
	}
}
