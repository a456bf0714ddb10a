/*
 * Registers named unlock conditions, each a predicate over a ConfigFieldValue, in a shared
 * dictionary that is created on first use. Every public static field is initialized through
 * Define, so the dictionary fills as the class initializes. The predicates read persistent stats,
 * per-item win and fail counts, other configs' unlock state, or the current player character.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using GameCore;

namespace GameContent
{
	public static class UnlockScripts
	{
		private static Dictionary<string, UnlockScript> _dict;

		public static Dictionary<string, UnlockScript> dict
		{
			get
			{
				return _dict ?? (_dict = new Dictionary<string, UnlockScript>());
			}
		}
		
		/// <summary>
		/// CallerMemberName supplies the name of the field being initialized, for example
		/// "field_unlockLevel", as the id; a repeated id replaces the earlier entry.
		/// </summary>
		public static UnlockScript Define(Func<ConfigFieldValue, bool> check, [CallerMemberName] string id = null)
		{
			var script = new UnlockScript(id)
			{
				check = check,
			};
			dict[id] = script;
			return script;
		}

		private static Dictionary<string, double> pstItems
		{
			get
			{
				return Util.app.persistentItemDict;
			}
		}

		public static UnlockScript field_unlockCondition_deathsExceeded = Define
		(
			v => (double)pstItems.TryGetValue(ConfigIds.item_statsDeathCount) >= (double)v
		);

		public static UnlockScript field_unlockCondition_stageReached = Define
		(
			v => (double)pstItems.TryGetValue(ConfigIds.item_statsBestPassedStageNumber) >= (double)v
		);
		
		/// <summary>
		/// A value below 1 always yields false; otherwise the result is
		/// Util.isReleaseVersionOrDebugging.
		/// </summary>
		public static UnlockScript field_unlockCondition_releaseVersion = Define
		(
			v => ((int)v >= 1 ? Util.isReleaseVersionOrDebugging : false)
		);

		public static UnlockScript field_unlockCondition_useItemsWinGame = Define
		(
			(v) =>
			{
				var list = v.groupedStringListValue;
				if(list == null)
				{
					return false;
				}
				// An empty list passes, because All is true for no elements.
				return list.All((x) =>
				{
					return (double)Util.persistentPlayerData.itemIdToWinGameCount.TryGetValue(x.key) >= 1;
				});
			}
		);

		public static UnlockScript field_unlockCondition_useItemsWinOrFailGame = Define
		(
			(v) =>
			{
				var list = v.groupedStringListValue;
				bool ret;
				if(list == null)
				{
					ret = false;
				}
				else
				{
					ret = list.All((x) =>
					{
						return (double)Util.persistentPlayerData.itemIdToWinGameCount.TryGetValue(x.key) >= 1;
					});
				}
				// Fail counts are checked only when win counts fail, so the result is true if
				// every item has a win or every item has a fail. Item A won and item B only failed
				// gives false.
				if(!ret)
				{
					list = v.groupedStringListValue;
					if(list == null)
					{
						return false;
					}
					ret = list.All((x) =>
					{
						return (double)Util.persistentPlayerData.itemIdToFailGameCount.TryGetValue(x.key) >= 1;
					});
				}
				return ret;
			}
		);

		public static UnlockScript field_unlockCondition_afterItemsUnlocked = Define
		(
			(v) =>
			{
				var list = v.groupedStringListValue;
				if(list == null)
				{
					return false;
				}
				return list.All((x) =>
				{
					// A missing config counts as locked.
					var config = Util.GetConfig(x.key, true);
					var ret = config?.isUnlocked ?? false;
					return ret;
				});
			}
		);

		/// <summary>
		/// With no player character, the lifted comparison against null is false.
		/// </summary>
		public static UnlockScript field_unlockLevel = Define
		(
			v => Util.playerCharacter?.level >= (int)v
		);

		public static UnlockScript field_unlockByCharacterOrder = Define
		(
			v => Util.playerCharacter?.config?.order >= (int)v
		);

		/// <summary>
		/// Always locked, whatever the value.
		/// </summary>
		public static UnlockScript field_wipGameContent = Define
		(
			v => false
		);
	}
}
