/*
 * Registers battle cheats: spawning 300 random mobs, ending the battle and clearing monsters,
 * killing enemies under the mouse, and adding 30 to the battle time.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Pool;
using UnityEngine.UI;

namespace GameCore
{
	partial class Tester
	{
		void AddCommands_Battle()
		{
			AddCommand("SpawnMonster300", "生成300个敌人".I18NFinal(), "战斗".I18NFinal(), KeyCode.P, () =>
			{
				for (var i = 0; i < 300; i++)
				{
					Util.game.CreateRandomMobWithEffect();
				}
			});

			AddCommand("EndLevelBattle", "结束关卡战斗".I18NFinal(), "战斗".I18NFinal(), KeyCode.B, () =>
			{
				Util.game.EndBattle();
				Util.stage.DestroyMonsters();
			});

			AddCommand("Kill", "杀死鼠标位置的敌人".I18NFinal(), "战斗".I18NFinal(), KeyCode.X, () =>
			{
				// Projects the mouse onto the y=0 ground plane; each Character on the enemy layer
				// within radius 1 then takes half of double.MaxValue in damage.
				var wp = Util.playerCamera.cam.GetWorldPositionOnPlaneXZ(Input.mousePosition, 0);
				using var _ = Util.OverlapSphereEntity(wp, 1, Util.playerCharacter.enemyLayerMask, out var overlaps);
				foreach (var x in overlaps)
				{
					if (x as Character is not { } target) continue;
					Util.playerCharacter.ApplyDamage(target, double.MaxValue / 2);
				}
				Util.SpawnSpriteParticleEffect("holyLight", wp, 1, Color.white);
			});

			AddCommand("AddBattleTime30", "增加战斗时间30".I18NFinal(), "战斗".I18NFinal(), KeyCode.None, () =>
			{
				// The start time moves back by 30 and the elapsed battle time forward by 30, so
				// the two stay consistent.
				Util.game.currentBattle.startTime -= 30;
				Util.game.currentBattle.battleTime += 30;
			});
		}
	}
}
