using System.Linq;

namespace GameCore
{
	partial class Tester
	{
		void AddCommands_Scenario()
		{
			AddCommand("ShowUIScenarioPrev", "显示下一个情节".I18NFinal(), "情节".I18NFinal(), () =>
			{
				OpenScenarioDelta(-1);
			});

			AddCommand("ShowUIScenarioNext", "显示上一个情节".I18NFinal(), "情节".I18NFinal(), () =>
			{
				OpenScenarioDelta(1);
			});

			AddCommand("RunEndingScenario", "运行结局情节".I18NFinal(), "情节".I18NFinal(), () =>
			{
				// The difficulty item is chosen first, and the items and map are rebuilt after it.
				Util.playerCharacter.talentData.slotTypeIdToSelectedItemIdDict[ConfigIds.type_DifficultyItem] = "difficulty_a_3";
				Util.player.RecreateInitialItems();
				Util.game.RecreateGameMap();
				// The last map node is used as the ending stage. Last throws if the map has no
				// nodes.
				Util.game.ExploreStage(Util.game.gameMap.nodesOrCreate.Values.Last());
				Util.game.EndBattle();
				Util.game.FinishStageAndOpenUIGameMap(true, null);
			});

			AddCommand("SkipTutorial", "跳过教程".I18NFinal(), "情节".I18NFinal(), () =>
			{
				// Count 1 records the shop tutorial scenario as already added before reloading.
				Util.app.data.persistentGame.player.itemAddCountDict.Set(ConfigIds.scenario_shop_tutorial, 1);
				RunCommandCode("Reload");
			});
		}


	}
}
