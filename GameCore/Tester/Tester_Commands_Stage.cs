using System.Linq;
using UnityEngine;

namespace GameCore
{
	partial class Tester
	{
		void AddCommands_Stage()
		{
			AddCommand("StartPrevStage", "开始上一关".I18NFinal(), "关卡".I18NFinal(), KeyCode.LeftArrow, () =>
			{
				// Any open scenario overlay is closed before the stage changes.
				if (UIOverlay.currentUIOverlay is UIScenario s) s.Close();
				Util.game.ExplorePrevStage();
			});
			AddCommand("StartNextStage", "开始下一关".I18NFinal(), "关卡".I18NFinal(), KeyCode.RightArrow, () =>
			{
				if (UIOverlay.currentUIOverlay is UIScenario s) s.Close();
				Util.game.ExploreNextStage();
			});

			// No key is bound to this command.
			AddCommand("StartEndStage", "开始最后一关".I18NFinal(), "关卡".I18NFinal(), KeyCode.None, () =>
			{
				if (UIOverlay.currentUIOverlay is UIScenario s) s.Close();
				// Last throws on an empty node collection.
				Util.game.ExploreStage(Util.game.gameMap.nodesOrCreate.Values.Last());
			});
		}
	}
}
