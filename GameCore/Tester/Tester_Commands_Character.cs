/*
 * Registers player-character cheats. SetHp1 deals damage equal to hp minus one rather than
 * assigning hp, SetHp9999 sets max hp and hp to 999999 in one chained assignment, and the others
 * add mana or kill the character.
 */
using UnityEngine;

namespace GameCore
{
	partial class Tester
	{
		void AddCommands_Character()
		{
			AddCommand("SetHp1", "设置HP=1".I18NFinal(), "角色".I18NFinal(), () =>
			{
				Util.player.character.TakeDamage(Util.player.character.hp - 1);
			});
			AddCommand("Die", "死亡".I18NFinal(), "角色".I18NFinal(), () =>
			{
				Util.player.character.Die();
			});
			AddCommand("SetHp9999", "设置HP=999999".I18NFinal(), "角色".I18NFinal(), KeyCode.H, () =>
			{
				Util.player.character.hp.value = Util.player.character.maxHp.value = 999999;
			});

			AddCommand("Mp+9999", "Mp+999999".I18NFinal(), "角色".I18NFinal(), () =>
			{
				Util.player.character.IncreaseMp(999999);
			});
		}
	}
}
