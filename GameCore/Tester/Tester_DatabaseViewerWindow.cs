/*
 * An editor-only window, toggled with F3, for checking content balance. Character, level,
 * difficulty and stage selections drive a formula summary, kanban boards of each character's
 * items, and monster stats for the stage. Computed values are kept in a string-keyed cache, which
 * is cleared whenever a selection changes. Dropping an item into another kanban column writes the
 * target character's order and the column's level into that item's row in the .cfg files. Hovering
 * an item label shows its generated description as a tooltip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;

namespace GameCore
{
	partial class Tester
	{
		class DatabaseViewerWindow : GUIWindow
		{
			int selectedStageNumber = 1;
			/// <summary>
			/// -1 means no level is selected; clicking the selected level again returns it to -1.
			/// </summary>
			double selectedLevel = -1;
			string selectedCharacterId = "playerChr_4";
			string selectedDifficultyId;
			Vector2Int chartRange = new(0, 40);
			Dictionary<string, object> cache = new();
			int maxStageNumber => Util.game.GetMaxStageNumber(selectedDifficulty);
			ConfigAccessor selectedDifficulty => Util.GetConfig(selectedDifficultyId);

			int selectedDifficultyOrder => selectedDifficulty?.order ?? 0;

			Vector2 scrollPos;

			/// <summary>
			/// The same memoization as Tester.GetOrSetCache, but per window and cleared by
			/// ClearCache; keys include the selection, as in "mob/5", where a value depends on it.
			/// </summary>
			T GetOrSetCache<T>(string key, Func<T> func)
			{
				if (cache.TryGetValue(key) is T v)
				{
					return v;
				}
				return (T)(cache[key] = func());
			}

			/// <summary>
			/// Outside the Unity editor this is false, so the window can be toggled only in the
			/// editor.
			/// </summary>
			public override bool CheckShortcut()
			{
				if (!Application.isEditor)
				{
					return false;
				}
				return Input.GetKeyDown(KeyCode.F3);
			}
			/// <summary>
			/// Keeps configs from all configs, or from those for poolId. It drops nulls, abstract,
			/// scenario-only and WIP entries, system items and affixes, and, when curLevel &gt;= 0,
			/// entries of another unlock level. The second OrderBy becomes the main key and
			/// inheritId only breaks ties, so unlock order 2 at level 3 sorts as 203.
			/// </summary>
			static ConfigAccessor[] GetItems(string poolId, double curLevel, Func<ConfigAccessor, bool> filter = null)
			{
				return (poolId == null ? Util.GetConfigs() : Util.GetConfigs(poolId))
					.Where(x =>
					{
						if (x == null) return false;
						if (x.isAbstract) return false;
						if (curLevel >= 0 && x.unlockLevel != curLevel) return false;
						if (x.isScenarioOnly) return false;
						if (x.wipGameContent) return false;
						if (x.IsType(ConfigIds.type_SystemItem)) return false;
						if (x.IsType(ConfigIds.type_Affix)) return false;
						if (filter != null && !filter(x)) return false;
						return true;
					})
					.OrderBy(x => x.inheritId)
					.OrderBy(x => x.unlockByCharacterOrder * 100 + x.unlockLevel)
					.ToArray();
			}

			/// <summary>
			/// Dedicated items are those with dedicatedCharacterIds, limited to ones dedicated to
			/// cha when cha is given.
			/// </summary>
			static ConfigAccessor[] GetItemsForCharacter(string poolId, double curLevel, ConfigAccessor cha)
			{
				return GetItems(poolId, curLevel, x => x.dedicatedCharacterIds != null && (cha != null ? x.IsDedicatedForCharacter(cha) : true));
			}

			/// <summary>
			/// Shared items have no dedicated characters and a non-negative unlock order. With cha,
			/// only those matching cha's order remain, and when curLevel &gt;= 0, only those at
			/// that level; GetItems gets -1 so that the level test happens here.
			/// </summary>
			static ConfigAccessor[] GetItemsForShared(string poolId, double curLevel, ConfigAccessor cha)
			{
				return GetItems(poolId, -1, x => x.dedicatedCharacterIds == null &&
					x.unlockByCharacterOrder >= 0 &&
					(cha == null ? true :
					(curLevel >= 0 ? x.unlockLevel == curLevel : true) &&
					x.unlockByCharacterOrder == cha.order));
			}

			public override void Refresh()
			{
				base.Refresh();
				ClearCache();
			}

			/// <summary>
			/// Drops the memoized values and the kanban boards so both are rebuilt from current
			/// configs on the next draw.
			/// </summary>
			void ClearCache()
			{
				cache.Clear();
				_chaKanbanInfos = null;
			}

			public override void OnClose()
			{
				base.OnClose();
			}

			public override void DrawContentGUI()
			{
				base.DrawContentGUI();
				var cha = Util.GetConfig(selectedCharacterId);
				using (new GUILayout.HorizontalScope())
				{
					GUILayout.Label("character", GUILayout.Width(150));
					var chaCfgs = GetOrSetCache("chas", () => Util.GetConfigs(ConfigIds.type_PlayerCharacter).OrderBy(x => x.order).ToArray());
					for (int i = 0; i < chaCfgs.Length; i++)
					{
						var x = chaCfgs[i];
						var c = x == cha;
						var itemCount = GetOrSetCache("chaItemCount/" + x.id, () => GetItemsForCharacter(null, -1, x).Length);
						var sharedItemCount = GetOrSetCache("sharedItemCount/" + x.id, () => GetItemsForShared(null, -1, x).Length);
						// Reads as "order.name(dedicated+shared)", for example "2.Name(15+20)".
						var displayStr = $"{x.order}.{x.finalDisplayName}({itemCount}+{sharedItemCount})";
						// An empty label reserves a layout rect that the colored button is then
						// drawn over.
						GUILayout.Label((string)null);
						var rect = GUILayoutUtility.GetLastRect();
						if (GUIUtil.Button(rect, c ? Color.white : Color.gray, displayStr))
						{
							// Clicking the selected character again clears the selection.
							selectedCharacterId = selectedCharacterId == x?.id ? null : x?.id;
							ClearCache();
						}
						var allItemCount = GetOrSetCache("allItemCount", () => GetItemsForCharacter(null, -1, null).Length + GetItemsForShared(null, -1, null).Length);
						// Compares the character's item total with the integer average per
						// character. With 200 items and 5 characters (average 40), a total of 50
						// gives 1.25, a bar a quarter of the way from yellow to green; a total of
						// 20 gives 0.5, halfway from red to yellow.
						var lr = ((float)(itemCount + sharedItemCount)) / (allItemCount / chaCfgs.Length);
						rect.height = 1;
						GUIUtil.Box(rect, lr > 1 ? Color.Lerp(Color.yellow, Color.green, lr - 1) : Color.Lerp(Color.red, Color.yellow, lr));
					}
				}
				using (new GUILayout.HorizontalScope())
				{
					GUILayout.Label("level", GUILayout.Width(150));
					// Level buttons run from 0 to maxLevel-1 of the selected character; there are
					// none when no character is selected.
					var level = cha?.maxLevel ?? 0;
					for (int i = 0; i < level; i++)
					{
						var x = i;
						var c = x == selectedLevel;
						GUILayout.Label((string)null);
						if (GUIUtil.Button(GUILayoutUtility.GetLastRect(), c ? Color.white : Color.gray, x.ToString()))
						{
							selectedLevel = selectedLevel == x ? -1 : x;
							ClearCache();
						}
					}
				}
				using (new GUILayout.HorizontalScope())
				{
					GUILayout.Label("difficulty", GUILayout.Width(150));
					foreach (var x in Util.configManager?.difficulties.EmptyIfNull())
					{
						var c = x == selectedDifficulty;
						if (GUIUtil.Button(c ? Color.white : Color.gray, $"{x?.order}.{x.finalDisplayName}"))
						{
							selectedDifficultyId = selectedDifficultyId == x?.id ? null : x?.id;
						}
					}
				}
					// The slider tops out at 120 for a difficulty with endless mode, and otherwise
					// at that difficulty's maximum stage number.
					selectedStageNumber = (int)GUIUtil.SliderField("stage", selectedStageNumber, 0, selectedDifficulty?.hasEndlessMode ?? false ? 120 : maxStageNumber);
				// Clears the cache when GUI.changed is set during this pass, for example after the
				// stage slider moves.
				if (GUI.changed)
				{
					ClearCache();
				}
				using (new GUILayout.HorizontalScope())
				{
					// A checked toggle keeps a category visible. allCategories fills only as
					// DrawCategory meets each id, so the toggles appear from the following pass.
					foreach (var x in allCategories)
					{
						if (GUILayout.Toggle(showingCategories.Contains(x), x, GUILayout.Width(100)))
						{
							showingCategories.Add(x);
						}
						else
						{
							showingCategories.Remove(x);
						}
					}
				}
				scrollPos = GUILayout.BeginScrollView(scrollPos);
				DrawCategory("总览", () =>
				{
					using (new GUILayout.VerticalScope("box"))
					{
						// Each row holds delegates for a label, a per-stage value and a cumulative
						// value. The delegates read the selection fields when called, so the array
						// cached under "summary" still reflects the current selection.
						var colDrawers = GetOrSetCache("summary", () => new System.Func<object>[][]
						{
							new System.Func<object>[] {
								() => "项",
								() => "值",
								() => "累计",
							},
							new System.Func<object>[] {
								() => "关卡奖励经验",
								() => GameFormulas.GetStageRewardExp(selectedStageNumber, selectedDifficulty?.expMul ?? 1, false),
								() => GameFormulas.GetAllStageRewardExp(selectedStageNumber, selectedDifficulty?.expMul ?? 1),
							},
							new System.Func<object>[]{
								() => "关卡奖励HP",
								() => GameFormulas.GetStageRewardHp(selectedStageNumber, false, false),
								() => { var v = GameFormulas.GetAllStagesRewardHp(selectedStageNumber); return "{0}(可受伤{1}次)".TryFormat(Util.FormatCount(v,2), (int)(v / GameFormulas.GetEstimatedMonsterAtk(selectedStageNumber, selectedDifficulty?.monsterAtkGrowthMul, selectedDifficulty?.endlessModeMonsterAtkGrowthMul))); },
							},
							new System.Func<object>[]{
								() => "关卡奖励护甲",
								() => GameFormulas.GetStageRewardArmor(selectedStageNumber, false, false),
								() => GameFormulas.GetAllStagesRewardArmor(selectedStageNumber),
							},
							new System.Func<object>[]{
								() => "关卡奖励MP",
								() => GameFormulas.GetStageRewardMp(selectedStageNumber, false, false),
								() => GameFormulas.GetAllStagesRewardMp(selectedStageNumber),
							},
							new System.Func<object>[]{
								() => "关卡奖励MP回复",
								() => GameFormulas.GetStageRewardMpRecover(selectedStageNumber, false, false),
								() => GameFormulas.GetAllStagesRewardMpRecover(selectedStageNumber),
							},
							new System.Func<object>[]{
								() => "关卡钱",
								() => GameFormulas.GetStageTotalMoney(selectedStageNumber),
								() => GameFormulas.GetAllStageTotalMoney(selectedStageNumber),
							},
							new System.Func<object>[]{
								() => "升级经验",
								() => GameFormulas.GetLevelupExp((int)selectedLevel),
								() => GameFormulas.GetAllLevelupExp((int)selectedLevel),
							},
							new System.Func<object>[]{
								() => "满级轮数",
								() => GameFormulas.GetAllLevelupExp((int)selectedLevel)/GameFormulas.GetAllStageRewardExp(selectedStageNumber, selectedDifficulty?.expMul ?? 1),
							},
							new System.Func<object>[]{
								() => "道具单价",
								() => GameFormulas.GetPrice(1,selectedStageNumber),
							},
						});
						GUIUtil.Table(colDrawers[0].Length, colDrawers.Length, c => 150, (c, r) =>
						{
							var v = colDrawers[r]?.Elem(c)?.Invoke();
							// Doubles are formatted with Util.FormatCount to two places; other
							// values are shown as their string form.
							if (v is double v2) v = Util.FormatCount(v2, 2);
							GUILayout.Label(v + "");
						});
					}
				});
				DrawCategory("道具看板", () =>
				{
					DrawItemKanban();
				});

				DrawCategory("怪物", () =>
				{
					using (new GUILayout.HorizontalScope())
					{
						// Each monster list holds configs of one type with positive weight that
						// can appear at the selected stage, cached per stage number.
						DrawMonsterGUI("Mobs", GetOrSetCache($"mob/{selectedStageNumber}", () => Util.GetConfigs(ConfigIds.type_Mob).Where(x => x.finalRandomWeight > 0 && x.CanAppearInStageNumber(selectedStageNumber)).ToArray()));

						using (new GUILayout.VerticalScope())
						{
							DrawMonsterGUI("Elites", GetOrSetCache($"elite/{selectedStageNumber}", () => Util.GetConfigs(ConfigIds.type_Elite).Where(x => x.finalRandomWeight > 0 && x.CanAppearInStageNumber(selectedStageNumber)).ToArray()));
							DrawMonsterGUI("Bosses", GetOrSetCache($"boss/{selectedStageNumber}", () => Util.GetConfigs(ConfigIds.type_Boss).Where(x => x.finalRandomWeight > 0 && x.CanAppearInStageNumber(selectedStageNumber)).ToArray()));
						}
					}
				});
				// Item labels carry the config id as their tooltip. When one is hovered, a
				// plain-text description built from a created Item is cached per id and drawn at
				// the mouse.
				if (GUI.tooltip.IsNotNullOrEmpty())
				{
					var s = GetOrSetCache("item/" + GUI.tooltip, () =>
					{
						var item = Item.Create(GUI.tooltip);
						if (item == null) return null;
						var s = (item.GetUIName(true) + " " +
							item.rarityConfig?.finalDisplayName + "\n" +
							item.GetTypeUIString(true) + "\n" +
							item.GetDecoratedDescription() + "\n" +
							item.GetEquippedFieldUIInfos()?.Select(x => x.finalFieldText)?.JoinStrings("\n"));
						s = RemoveRichTags(s);
						// Collapses each doubled newline in a single pass, so three newlines in a
						// row become two.
						s = s.Replace("\n\n", "\n");
						return s;
					});
					GUIUtil.Tooltip(Event.current.mousePosition, s);
				}
				GUILayout.EndScrollView();
			}

			/// <summary>
			/// Caches the values together with their min and max under id, so the chart's scale is
			/// computed once per cache lifetime.
			/// </summary>
			void DrawChart(Rect rect, string id, Func<double[]> getValues, Color color)
			{
				var v = GetOrSetCache(id, () =>
				{
					var v = getValues();
					return (v, v.Min(), v.Max());
				});
				GUIUtil.Chart(rect, v.v, v.Item2, v.Item3, color);
			}

			string RemoveRichTags(string text)
			{
				// Removes everything between < and >, so "<color=red>Sword</color>" becomes
				// "Sword".
				return Regex.Replace(text, "<[^>]*>", "");
			}
			HashSet<string> showingCategories = new();
			HashSet<string> allCategories = new();
			/// <summary>
			/// A category is shown the first time its id is seen; after that the toggle row
			/// controls its visibility.
			/// </summary>
			void DrawCategory(string id, Action action)
			{
				if (allCategories.Add(id))
				{
					showingCategories.Add(id);
				}
				if (!showingCategories.Contains(id)) return;
				using (new GUILayout.VerticalScope("box"))
				{
					GUILayout.Label(id);
					action();
				}
			}


			/// <summary>
			/// One kanban board: one branch or category group of a character's items, keyed by
			/// unlock level, with the group's summed talent cost.
			/// </summary>
			class CharacterKanbanInfo
			{
				public ConfigAccessor chaCfg;
				public string infoStr;
				public int talentCost;
				public Dictionary<int, List<ConfigAccessor>> contentData;
				public GUIKanban kanban;
				public bool isDedicatedItem;
			}
			/// <summary>
			/// Relative folder searched by the config lookup and edited by ChangeConfigs.
			/// </summary>
			static string configFolderPath = "Assets/ExternalAssets/Resources/Config";
			Dictionary<ConfigAccessor, List<CharacterKanbanInfo>> _chaKanbanInfos;
			/// <summary>
			/// Built on first access, and built again after ClearCache sets the backing field to
			/// null.
			/// </summary>
			Dictionary<ConfigAccessor, List<CharacterKanbanInfo>> chaKanbanInfos => _chaKanbanInfos ?? (_chaKanbanInfos = LoadItemKanbans());

			/// <summary>
			/// Builds boards for each character in order, then gives every board a drop handler
			/// that can find the source board among all of them.
			/// </summary>
			Dictionary<ConfigAccessor, List<CharacterKanbanInfo>> LoadItemKanbans()
			{
				var chas = Util.GetConfigs(ConfigIds.type_PlayerCharacter)
					.OrderBy(x => x.order);
				var dict = chas.ToDictionary(x => x, x => GetList(x));
				CharacterKanbanInfo[] kanbans = dict.Values.SelectMany(x => x).ToArray();
				kanbans.Foreach(info =>
				{
					info.kanban.onDrop = (srcKanban, srcCol, srcIndex, destCol, destIndex) =>
					{
						// The source board is found by reference among all boards, so items can
						// move between characters and groups.
						var srcKanbanInfo = kanbans.FirstOrDefault(x => x.kanban == srcKanban);
						var item = srcKanbanInfo?.contentData?.TryGetValue(srcCol)[srcIndex];
						var list = info.contentData.GetOrSetNew(destCol);
						srcKanbanInfo?.contentData?.TryGetValue(srcCol).RemoveAt(srcIndex);
						if (srcKanban == info.kanban)
						{
							if (srcCol == destCol)
							{
								// Within one column, removing the source first shifts later
								// indices down by one. Moving index 1 to 4 therefore inserts at 3,
								// where the item was dropped.
								if (destIndex > srcIndex)
								{
									destIndex--;
								}
							}
						}
						list.Insert(destIndex, item);
						// Writes the target character's order and the destination column's level
						// into the item's row in the config files.
						ChangeConfigs(new Dictionary<string, (string, string)[]>
						{
							{
								item.name,
								new[]
								{
									("解锁根据角色序号",info.chaCfg.order+""),
									("解锁等级",destCol+""),
								}
							},
						});
					};
				});
				return dict;

			}

			List<CharacterKanbanInfo> GetList(ConfigAccessor chaCfg)
			{
				return GetItems(chaCfg).ToList();
			}

			IEnumerable<CharacterKanbanInfo> GetItems(ConfigAccessor chaCfg)
			{
				// Groups by branch, category and dedicated character keys together, so shared and
				// dedicated items of one category land on separate boards.
				var cats = GetItemsForCharacter(null, -1, chaCfg)
					.Concat(GetItemsForShared(null, -1, chaCfg))
					.GroupBy(x => x.branch + x.category + x.dedicatedCharacterIds?.Select(c => c.key)?.JoinStrings(""))
					.ToArray();
				foreach (var item in cats)
				{
					var items = item.ToArray();
					var first = items.FirstOrDefault();
					// The board label prefers the branch, then the category, then "MISC".
					yield return GetInfo(items, chaCfg, first.branch ?? first.category ?? "MISC");
				}
			}
			CharacterKanbanInfo GetInfo(ConfigAccessor[] items, ConfigAccessor chaCfg, string infoStr)
			{
				// Maps each unlock level to its items, with dedicated items listed before shared
				// ones.
				var d = items.GroupBy(x => x.unlockLevel).ToDictionary(x => x.Key, x => x.OrderBy(c => c.dedicatedCharacterIds != null ? 0 : 1).ToList());
				// One column for each level from 0 to maxLevel-1. Each header draws the level
				// number and a 1-pixel bar comparing that level's item count with the character's
				// average per level, colored as in the character row.
				var kanban = new GUIKanban(
					Enumerable.Range(0, chaCfg.maxLevel).Select(x => GUIKanbanColumn.Create(rect =>
					{
						GUI.Label(rect, x.ToString());
						var a = GetOrSetCache($"sharedItemCount/{chaCfg.id}/{x}", () => GetItemsForShared(null, x, chaCfg).Length);
						var allItemCount = GetOrSetCache($"allItemCount/{chaCfg.id}", () => GetItemsForCharacter(null, -1, chaCfg).Length + GetItemsForShared(null, -1, chaCfg).Length);
						var b = GetOrSetCache($"chaItemCount/{chaCfg.id}/{x}", () => GetItemsForCharacter(null, x, chaCfg).Length);
						var lr = ((float)(b + a)) / (allItemCount / chaCfg.maxLevel);
						rect.height = 1;
						GUIUtil.Box(rect, lr > 1 ? Color.Lerp(Color.yellow, Color.green, lr - 1) : Color.Lerp(Color.red, Color.yellow, lr));
					}, 90)).ToArray(),
					col => d.TryGetValue(col)?.Count ?? 0
				);
				kanban.onDrawItem = (col, index, rect) =>
				{
					var a = d.TryGetValue(col)?.Elem(index);
					if (a == null) return;
					GUIUtil.Sprite(rect.SetWidth(20), a.iconOrModelSprite);
					GUIUtil.Sprite(rect.AddX(20).SetWidth(20), a.resonanceConfig?.iconOrModelSprite);
					// The tooltip carries the id, so hovering feeds the item tooltip in
					// DrawContentGUI.
					var content = new GUIContent(a.finalDisplayName.AddRichTagColor(a.rarity?.rarityColor ?? Color.white), a.id);
					GUI.Label(rect.AddX(40).AddWidth(-40), content);
				};
				kanban.onClickItem = (col, index, rect) =>
				{
					var a = d.TryGetValue(col)?.Elem(index);
					if (a == null) return;
					// A right click copies the config name, which GetConfigSmart and command codes
					// accept.
					if (Event.current.button == 1)
						GUIUtility.systemCopyBuffer = a.name;
				};
				kanban.getItemBackgroundColor = (col, index) =>
				{
					// The background is the item's type color darkened to 30%.
					return d[col][index].typeColor.MultiplyRGB(0.3f);
				};
				// Sums upgradeTalentCost times maxTalentLevel over the board's items; a cost of 5
				// with 3 levels adds 15.
				var talentCost = items.Sum(x => x.upgradeTalentCost * x.maxTalentLevel);
				return new CharacterKanbanInfo
				{
					chaCfg = chaCfg,
					infoStr = infoStr,
					talentCost = talentCost,
					isDedicatedItem = items.Any(x => x.dedicatedCharacterIds != null),
					contentData = d,
					kanban = kanban,
				};
			}
			/// <summary>
			/// Scans each .cfg under the folder for a line matching "[...#name]". It returns the
			/// file and the 1-based line number, or (null, -1) when no line matches.
			/// </summary>
			static (string file, int line) FindConfigFileAndLineNumber(string cfgName)
			{
				foreach (var file in Directory.GetFiles(configFolderPath, "*.cfg", SearchOption.AllDirectories))
				{
					string[] lines = File.ReadAllText(file).Split('\n');
					for (int i = 0; i < lines.Length; i++)
					{
						string line = lines[i];
						if (Regex.IsMatch(line, @"\[.*#" + Regex.Escape(cfgName) + @"\]"))
						{
							return (file, i + 1);
						}
					}
				}
				return (null, -1);
			}
			/// <summary>
			/// Parses each .cfg file and sets the listed fields on rows whose name is a key of
			/// rowChanges, skipping fields a row lacks. A file is written back, from the parsed
			/// document's string form, only when at least one field changed.
			/// </summary>
			void ChangeConfigs(
				Dictionary<string, (string field, string value)[]> rowChanges
			)
			{
				Directory.GetFiles(configFolderPath, "*.cfg", System.IO.SearchOption.AllDirectories).Foreach(filePath =>
				{
					var doc = ConfigDocData.Parse(File.ReadAllText(filePath));
					var changed = false;
					doc.configs.Foreach(config =>
					{
						var name = config.name;
						if (name != null && rowChanges.TryGetValue(name, out var changes))
						{
							changes.Foreach(change =>
							{
								var field = config.GetField(change.field);
								if (field != null)
								{
									field.value = change.value;
									changed = true;
								}
							});
						}
					});
					if (changed)
					{
						File.WriteAllText(filePath, doc + "");
					}
				});
			}

			/// <summary>
			/// For each character, shows the total talent cost of its boards, then draws each
			/// board. Only the first board is drawn with the flag set to true, and each board's
			/// label is overlaid at the bottom of its rect, in yellow when it holds dedicated
			/// items.
			/// </summary>
			void DrawItemKanban()
			{
				foreach (var x in chaKanbanInfos)
				{
					using (new GUILayout.VerticalScope("box"))
					{
						var sum = x.Value.Sum(x => x.talentCost);
						GUILayout.Label(x.Key.name + $" 总消耗天赋点:{sum}");
						for (int i = 0; i < x.Value.Count; i++)
						{
							var item = x.Value[i];
							item.kanban.Draw(i == 0, scrollPos);
							var rect = GUILayoutUtility.GetLastRect();
							GUI.Label(rect.AddY(rect.height - 20), item.infoStr.AddRichTagColor(item.isDedicatedItem ? Color.yellow : Color.white));
						}
					}
					GUILayout.Space(100);
				}
			}

			void DrawItemLabel(ConfigAccessor item)
			{
				GUILayout.Label(new GUIContent(item.finalDisplayName.AddRichTagColor(item.typeColor), item.id));
				var last = GUILayoutUtility.GetLastRect();
				// A right mouse press on the label copies the config name to the clipboard.
				if (Event.current.button == 1 && Event.current.type == EventType.MouseDown)
				{
					if (last.Contains(Event.current.mousePosition))
					{
						GUIUtility.systemCopyBuffer = item.name;
					}
				}
			}

			/// <summary>
			/// Skips empty lists. The header shows the first monster's attack with stage and
			/// difficulty growth applied, and the table rows scale hp and attack the same way.
			/// </summary>
			void DrawMonsterGUI(string title, ConfigAccessor[] list)
			{
				if (list.Length == 0) return;
				Util.GetConfig(ConfigIds.type_MobStage, true);
				using (new GUILayout.VerticalScope("box"))
				{
					GUILayout.Label($"{title}({list.Length})" + $" atk:" + Util.FormatCount(list[0].atk + GameFormulas.GetMonsterAtkBonus(list[0].atk, selectedStageNumber, selectedDifficulty?.monsterAtkGrowthMul, selectedDifficulty?.endlessModeMonsterAtkGrowthMul), 2));
					GUIUtil.Table(new[]
					{
						GUITableColumn.Create("", 20, i =>{
							GUIUtil.Sprite(list[i].iconOrModelSprite, 20, 20);
						}),
						GUITableColumn.Create("name",150, i =>{
							DrawItemLabel(list[i]);
						}),
						GUITableColumn.Create("maxHp",90, i =>{
							return Util.FormatCount(GameFormulas.GetMonsterHpWithBonus(list[i].maxHp, selectedStageNumber, selectedDifficulty?.monsterHpGrowthRate ?? 0, selectedDifficulty?.endlessModeMonsterHpGrowthRate ?? 0).Round(0), 2);
						}),
						GUITableColumn.Create("atk",70, i =>{
							return Util.FormatCount(list[i].atk + GameFormulas.GetMonsterAtkBonus(list[i].atk, selectedStageNumber, selectedDifficulty?.monsterAtkGrowthMul, selectedDifficulty?.endlessModeMonsterAtkGrowthMul).Round(1), 2);
						}),
						GUITableColumn.Create("level",70, i =>{
							return list[i].appearInStageNumber;
						}),
					}, list.Length);
				}
			}


		}
	}
}
