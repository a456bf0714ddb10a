using System;
using UnityEngine;

namespace GameCore
{
	partial class Tester
	{
		void AddCommands_UI()
		{
			AddCommand("ShowUIShop", "显示商店UI".I18NFinal(), "UI".I18NFinal(), KeyCode.E, () =>
			{
				// When the shop is already open, its restock state is reset and it restocks in
				// place.
				if (UIOverlay.currentUIOverlay is UIShop ui)
				{
					ui.playerInventory = Util.player.inventory;
					ui.allowPlayerSell = true;
					// -1 here and on lastStageNumber below clears the recorded stage numbers.
					ui.lastRestockStageNumber = -1;
					// With ints the upper bound is excluded, so int.MaxValue is never drawn.
					ui.restockCount = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
					ui.itemIdToBuyCountDict?.Clear();
					ui.shoppingData.shopSlots?.Clear();
					Util.player.data?.rewardReceiver?.With(x => x.lastStageNumber = -1);
					ui.Restock();
				}
				else
				{
					Util.OpenShopUI(null, true);
				}
			});

			AddCommand("ShowModMenu", "打开MOD菜单".I18NFinal(), "UI".I18NFinal(), () =>
			{
				Util.OpenUIWorkshop();
			});

			AddCommand("ShowTalentUI", "打开天赋UI".I18NFinal(), "UI".I18NFinal(), () =>
			{
				Util.OpenUIOverlayWithTransition<UICharacterInitialInventory>();
			});

			AddCommand("ShowUITitle", "打开标题界面".I18NFinal(), "UI".I18NFinal(), () =>
			{
				// Reset so the title does not treat the splash as already shown.
				UITitle.showedSplashScreen = false;
				Util.OpenUIOverlayWithTransition<UITitle>();
			});

			AddCommand("ShowCharacterSelect", "显示角色选择界面".I18NFinal(), "UI".I18NFinal(), () =>
			{
				Util.OpenUIOverlay<UICharacterSelect>();
			});

			AddCommand("OpenGameMap", "打开地图UI".I18NFinal(), "UI".I18NFinal(), () =>
			{
				Util.game.FinishStageAndOpenUIGameMap(true, null);
			});

			AddCommand("ShowUIGameMapAllNodes", "显示地图全部节点".I18NFinal(), "UI".I18NFinal(), () =>
			{
				// Reuses an open map overlay or opens one, then enables debugging.
				if (UIOverlay.currentUIOverlay is not UIGameMap ui)
					ui = Util.OpenUIOverlay<UIGameMap>();
				ui.SetIsDebugging(true);
			});
		}
	}
}
