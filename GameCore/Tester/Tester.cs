/*
 * Hosts the debug tooling singleton: a case-insensitive registry of named commands, a command
 * panel drawn with IMGUI, a history of typed command codes kept in PlayerPrefs, and a list of
 * optional debug windows. Command text from the console, the clipboard, the history buttons or the
 * panel reaches RunCommandCode, which splits it into lines. Each line first tries a registered
 * command by its first word. Failing that, it resolves a config by id, name or title and acts on
 * it according to the config's type. While the panel or any window is open the game stays paused,
 * and the command set is rebuilt from the AddCommands_* methods on Awake and on every config
 * reload.
 */
using Febucci.UI.Core;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.TextCore.LowLevel;
using static IngameDebugConsole.DebugLogConsole;

namespace GameCore
{
	public partial class Tester : AgsBehaviour
	{
		/// <summary>
		/// Base for full-screen debug windows drawn from OnGUI; subclasses supply the content, an
		/// optional toggle shortcut that Update polls each frame, and cleanup in OnClose.
		/// </summary>
		class GUIWindow
		{
			bool _enabled;

			public bool enabled
			{
				get => _enabled;
				set => SetEnabled(value);
			}

			/// <summary>
			/// Repeated sets are ignored, so OnClose runs only on a real change from enabled to
			/// disabled, not on every assignment of false.
			/// </summary>
			void SetEnabled(bool v)
			{
				if (_enabled == v) return;
				_enabled = v;
				if (!v)
					OnClose();
			}

			public virtual void Refresh() { }

			public virtual bool CheckShortcut() => false;

			public virtual void DrawWindowGUI()
			{
				if (!enabled) return;
				// The instance hash is the window id, so each window keeps its own IMGUI id; the
				// rect covers the 1920x1080 reference size, which OnGUI scales to the screen.
				GUI.Window(GetHashCode(), new Rect(Vector2.zero, refRes), id =>
				{
					DrawContentGUI();
				}, GetType().Name);
			}

			public virtual void OnClose() { }

			public virtual void DrawContentGUI() { }
		}

		/// <summary>
		/// One registered command: a keyCode left at its default means no hotkey, and action
		/// receives the words after the id, or null when run from the panel or a hotkey.
		/// </summary>
		public class CommandInfo
		{
			public string id;
			public string name;
			public KeyCode keyCode;
			public string category;
			public System.Action<string[]> action;
		}

		public static Tester main { get; private set; }
		Dictionary<string, object> cache = new();

		List<GUIWindow> guiWindows = new();

		/// <summary>
		/// Keys compare case-insensitively, so typing "kill" finds "Kill"; registering an existing
		/// id replaces the earlier command.
		/// </summary>
		public Dictionary<string, CommandInfo> commands = new(System.StringComparer.OrdinalIgnoreCase);

		/// <summary>
		/// Commands grouped by category, with each group cut into rows of at most five buttons;
		/// built when the panel opens so it matches the current registry.
		/// </summary>
		Dictionary<string, CommandInfo[][]> groupedCommandMatrixForUI;

		Vector2 commandWindowScrollPos;

		bool commandGUIEnabled;
		/// <summary>
		/// Set when a hotkey command runs while backquote is held, so that releasing backquote then
		/// closes the panel.
		/// </summary>
		bool hasRunCommand;
		/// <summary>
		/// When true, InvokeCommand leaves the session's abnormal-play flag untouched.
		/// </summary>
		bool skipCheat;

		IngameDebugConsole.DebugLogManager console => IngameDebugConsole.DebugLogManager.main;

		void Awake()
		{
			main = this;
			if (console == null)
			{
				// Instantiates the console prefab from Resources when none exists yet, so that
				// console is non-null for the steps below.
				Resources.Load<IngameDebugConsole.DebugLogManager>("IngameDebugConsole").CloneGameObject();
			}
			// Text typed into the debug console is run through RunCommandCode; the result tells
			// whether any line matched a command or a config.
			executeCommandOverrider = commandCode =>
			{
				if (RunCommandCode(commandCode))
					return true;
				return false;
			};
			isConsoleVisible = false;

			ReinitCommands();

			commandGUIEnabled = false;
			RefreshPause();

			console.StartWaitForFrames(1, () =>
			{
				console.FindChild<IngameDebugConsole.DebugLogPopup>("DebugLogPopup").Hide();
			});
			// On config reload (ignored during the first second after a level load), the player's
			// data is read and applied again and the character's velocity is zeroed. The HUD is
			// moved to the front of the overlay list, and an open shop or pause overlay is
			// reopened before the commands are rebuilt.
			AgsUtil.ListenEvent(this, ConfigManager.onReload, () =>
			{
				if (Time.timeSinceLevelLoad < 1) return;
				var data = Util.player?.GetData();
				if (data == null) return;
				Util.player?.ApplyData(data);
				if (Util.player?.character is { } ch)
					ch.rb.With(x => x.velocity = Vector3.zero);
				var overlays = UIOverlay.allEnabledOverlays;
				overlays.Remove(UIHud.main);
				overlays.Insert(0, UIHud.main);
				// Being the first sibling makes the HUD render before, and so behind, the other
				// overlays.
				UIHud.main.transform.SetAsFirstSibling();

				var shop = overlays.OfType<UIShop>().FirstOrDefault();
				if (shop != null)
				{
					shop.Close();
					// The reopened shop gets the player's inventory and has selling enabled before
					// its first restock.
					Util.OpenUIOverlay<UIShop>(ui =>
					{
						ui.playerInventory = Util.player.inventory;
						ui.allowPlayerSell = true;
						ui.TryInitialRestock();
					});
				}

				var pause = overlays.OfType<UIPause>().FirstOrDefault();
				if (pause != null)
				{
					pause.Close();
					Util.OpenUIOverlay<UIPause>();
				}
				ReinitCommands();
			});
		}

		public bool isConsoleVisible
		{
			get => console.isLogWindowVisible;
			set
			{
				if (value)
					console.Show();
				else
					console.Hide();
			}
		}

		/// <summary>
		/// True while the console, the command panel or any debug window is showing.
		/// </summary>
		public bool isUIVisible => isConsoleVisible || commandGUIEnabled || guiWindows.Any(x => x.enabled);

		static Vector2 refRes = new Vector2(1920, 1080);

		/// <summary>
		/// Ratio of the screen to 1920x1080; for example, a 2560x1440 screen gives (1.333, 1.333).
		/// </summary>
		static Vector2 resScale => new(Screen.width / refRes.x, Screen.height / refRes.y);

		/// <summary>
		/// Returns the stored value when it is a T; otherwise calls func, stores the result under
		/// key and returns it. A stored null does not pass the type test, so func is called again
		/// the next time.
		/// </summary>
		T GetOrSetCache<T>(string key, System.Func<T> func)
		{
			if (cache.TryGetValue(key) is T v)
			{
				return v;
			}
			return (T)(cache[key] = func());
		}

		/// <summary>
		/// Draws the command panel: command buttons per category, a 3x2 grid of save slots, and a
		/// column of history entries. Nothing is drawn until SetCommandGUIEnabled(true) has built
		/// the grouped matrix.
		/// </summary>
		void DrawCommandGUI()
		{
			if (groupedCommandMatrixForUI == null) return;
			GUI.Window(GUIUtility.GetControlID(FocusType.Passive), new Rect(20, 20, 1400, 940), id =>
			{
				GUILayout.BeginHorizontal();
				{
					GUILayout.FlexibleSpace();
					if (GUILayout.Button("X", GUILayout.Width(30), GUILayout.Height(30)))
					{
						SetCommandGUIEnabled(false);
					}
				}
				GUILayout.EndHorizontal();
				GUILayout.BeginHorizontal();
				{
					GUILayout.BeginVertical(GUILayout.Width(1000));
					{
						GUILayout.Label("指令".I18NFinal());
						commandWindowScrollPos = GUILayout.BeginScrollView(commandWindowScrollPos, GUILayout.Height(700));
						foreach (var x in groupedCommandMatrixForUI)
						{
							{
								var category = x.Key;
								var commandMatrix = x.Value;
								GUILayout.Space(10);
								GUILayout.Label($"<b>[{category}]</b>");
								for (var i = 0; i < commandMatrix.Length; i++)
								{
									var commandRow = commandMatrix[i];
									GUILayout.BeginHorizontal();
									for (var j = 0; j < commandRow.Length; j++)
									{
										var cmd = commandRow[j];
										// The label appends the hotkey in brackets when one is
										// set, for example "name[X]".
										if (GUILayout.Button($"{cmd.name}{(cmd.keyCode != default ? $"[{cmd.keyCode}]" : null)}", GUILayout.Width(190)))
										{
											// The panel is closed before the command runs, so the
											// RefreshPause inside InvokeCommand unpauses the game
											// for the action.
											commandGUIEnabled = false;
											Util.OpenUIMessageStrip(cmd.name, 0.5f);
											InvokeCommand(cmd, null);
										}
									}
									GUILayout.EndHorizontal();
								}
							}
						}
						GUILayout.EndScrollView();
						GUILayout.Label("存档".I18NFinal());
						// Six cells, 3 columns by 2 rows, with slot = row*3 + col; row 1, column 2
						// is slot 5, and slot 0 is labelled as the autosave.
						GUIUtil.Table(3, 2, _ => 200, (col, row) =>
						{
							var slot = row * 3 + col;
							var saveDataPath = Util.app.GetSaveDataPath(slot);
							// Shows the save file's last write time, or a placeholder label when
							// no file exists for the slot.
							var writeTimeLabel = File.Exists(saveDataPath) ? File.GetLastWriteTime(saveDataPath).ToString("yyyy-MM-dd HH:mm:ss") : "无";
							using (new GUILayout.VerticalScope("box"))
							{
								GUILayout.Box(
									(slot == 0 ? "AutoSave" : $"Slot{slot}") +
									$" ({writeTimeLabel})");
								using (new GUILayout.HorizontalScope())
								{
									if (GUILayout.Button("Save"))
									{
										Util.app.SaveData(slot);
									}
									if (GUILayout.Button("Load"))
									{
										SetCommandGUIEnabled(false);
										Util.app.LoadGame(slot);
									}
									if (GUILayout.Button("Delete"))
									{
										Util.app.DeleteDataFile(slot);
									}
								}
							}
						});
					}
					GUILayout.EndVertical();
					GUILayout.BeginVertical(GUILayout.Width(380));
					{
						GUILayout.Label("指令历史".I18NFinal());
						foreach (var x in historyCommandCodes)
						{
							if (GUILayout.Button($"{x}"))
							{
								SetCommandGUIEnabled(false);
								RunCommandCode(x);
							}
						}
					}
					GUILayout.EndVertical();
				}
				GUILayout.EndHorizontal();
			}, "Command Panel");
		}

		/// <summary>
		/// Persisted history: command codes separated by newlines under one PlayerPrefs key, newest
		/// first.
		/// </summary>
		static string historyCommandCodesString
		{
			get => PlayerPrefs.GetString("Tester.historyCommandCodesString");
			set => PlayerPrefs.SetString("Tester.historyCommandCodesString", value);
		}

		static string[] historyCommandCodes => historyCommandCodesString?.Split("\n")?.Where(x => x.IsNotNullOrEmpty()).ToArray();

		/// <summary>
		/// Real newlines are escaped as \\n so each entry stays on one line, and RunGMCode turns
		/// them back into separators on replay. The code is then moved to the front with duplicates
		/// removed, and at most 30 entries are kept.
		/// </summary>
		void AddHistoryCommandCode(string code)
		{
			code = code.Replace("\n", "\\n");
			var list = historyCommandCodesString.Split("\n").ToList();
			list.RemoveAll(x => x == code);
			list.Insert(0, code);
			historyCommandCodesString = list.Take(30).JoinStrings("\n");
		}

		public void SetCommandGUIEnabled(bool v)
		{
			commandGUIEnabled = v;
			if (v)
			{
				// Groups by category, then chunks each group by index/5; for example, 12 commands
				// give rows of 5, 5 and 2.
				groupedCommandMatrixForUI = commands.Values.GroupBy(x => x.category).ToDictionary(x => x.Key, x => x.Select((a, i) => new { a, i }).GroupBy(b => b.i / 5).Select(c => c.Select(y => y.a).ToArray()).ToArray());
			}
			RefreshPause();
		}

		/// <summary>
		/// Trims the code, runs it, and stores the whole code in history only when at least one
		/// line matched.
		/// </summary>
		public bool RunCommandCode(string code)
		{
			code = code?.Trim();
			if (RunGMCode(code))
			{
				AddHistoryCommandCode(code);
				return true;
			}
			return false;
		}

		bool RunGMCode(string code)
		{
			bool suc = false;
			// Literal \\n, real newlines and semicolons all separate lines, so "Kill;AddMoney9999"
			// runs two lines. Every non-empty line is tried even after one fails, and the result
			// is true if any line succeeded.
			code?.Replace("\\n", "\n")?.Replace(";", "\n")?.Split("\n")?.Select(x => x.Trim())?.Where(x => x.IsNotNullOrEmpty())?.Foreach(line =>
			{
				if (RunGMCodeLine(line))
					suc = true;
			});
			return suc;
		}

		/// <summary>
		/// Splits on single spaces, so the first word is the command id or config query and the
		/// rest are arguments; consecutive spaces produce empty arguments. A registered command
		/// takes precedence over a config that matches the same text.
		/// </summary>
		bool RunGMCodeLine(string code)
		{
			var words = code.Split(" ");
			var id = words[0];
			var args = words.Skip(1)?.ToArray();
			if (commands.TryGetValue(id, out var cmd))
			{
				InvokeCommand(cmd, args);
				AddHistoryCommandCode(code);
				return true;
			}
			var cfg = GetConfigSmart(id);
			if (cfg is null)
			{
				return false;
			}
			// The config is marked unlocked before the type dispatch, even when no branch below
			// handles it and the method returns false.
			Util.app.unlockedItemIds.Add(cfg?.id);

			var inv = Util.player.inventory;

			if (cfg.IsType(ConfigIds.type_Item))
			{
				// An optional first argument names an affix, resolved in the same fuzzy way;
				// "<item> <affix>" adds the item carrying that affix.
				var affixCode = args?.Elem(0);
				var affixCfg = affixCode.IsNotNullOrEmpty() ? GetConfigSmart(affixCode) : null;
				var item = affixCfg is null ? Item.Create(cfg.id) : Item.CreateWithAffix(cfg.id, affixCfg.id);
				inv.ForceAddItem(item);
				Util.OpenUIMessageStrip($"AddItem:{cfg}.", 0.5f);

				if (UIOverlay.currentUIOverlay is UIShop ui2)
				{
					ui2.RefreshUI();
				}
				return true;
			}
			else if (cfg.IsType(ConfigIds.type_Skill))
			{
				inv.ForceAddItem(cfg.id);
				// A skill is added to the inventory, and its talent level is raised by one before
				// the skill talent inventory refreshes.
				Util.AddCount(Util.playerCharacter.talent.data.itemIdToLevelDict, cfg.id, 1);
				Util.playerCharacter.skillTalentInventory.Refresh();
				Util.OpenUIMessageStrip($"AddSkill:{cfg}.", 0.5f);

				if (UIOverlay.currentUIOverlay is UIShop ui2)
				{
					ui2.RefreshUI();
				}
				return true;
			}
			else if (cfg.IsType(ConfigIds.type_Monster))
			{
				var spawner = new Spawner { characterId = cfg.id, totalSpawnCount = 1 };
				// The extra arguments are resolved to configs when the monster spawns; only
				// item-type matches are given to it, and the rest are dropped.
				if (args != null && args.Length > 0)
				{
					spawner.onSpawn += cha =>
					{
						var itemIds = args
						.Select(x => GetConfigSmart(x))
						.Where(x => x?.IsType(ConfigIds.type_Item) == true)
						.Select(x => x.id)
						.ToArray();

						cha.AddItems(new GroupedStringList(itemIds));
					};
				}
				Util.game.SpawnInBattle(spawner);
				return true;
			}
			else if (cfg.IsType(ConfigIds.type_Servant) || cfg.IsType(ConfigIds.type_Trap))
			{
				Util.playerCharacter.CreateSubCharacter(cfg.id, true);
				return true;
			}
			else if (cfg.IsType(ConfigIds.type_Scenario))
			{
				var ui = Util.CreateUIOverlay<UIScenario>();
				ui.OpenAndRun(cfg.id, onFinish: null, skipDialogAfterSelectOption: false);
				return true;
			}
			else if (cfg.IsType(ConfigIds.type_Buff))
			{
				Util.player.character.AddBuff(cfg.id, 1);
				return true;
			}
			else if (cfg.IsType(ConfigIds.type_PlayerCharacter))
			{
				Util.player.RecreateCharacter(cfg.id);
				return true;
			}
			else if (cfg.IsType(ConfigIds.type_Npc))
			{
				// NPCs appear one unit from the player in a random horizontal direction and play a
				// fall animation.
				Util.stage.CreateEntity(cfg.id, Util.player.characterPosition + UnityEngine.Random.insideUnitSphere.SetY(0).normalized).PlayFallAnimation(10, 1, null);
				return true;
			}
			else if (cfg.IsType(ConfigIds.type_EnvObject))
			{
				Util.stage.CreateEntity(cfg.id, Util.player.characterPosition);
				return true;
			}
			else if (cfg.IsType(ConfigIds.type_Stage))
			{
				// The port trigger is rebuilt with the onPlayerEnter handler that is read from the
				// stage's trigger after the load.
				Util.stage.Load(cfg);
				Util.stage.RecreatePortTrigger(Util.stage.portTrigger.onPlayerEnter);
				return true;
			}
			else if (cfg.IsType(ConfigIds.type_Affix))
			{
				// An affix replaces the affixes of the item selected in an open shop; with no shop
				// or no selection, control falls through to return false.
				if ((UIOverlay.currentUIOverlay as UIShop)?.selectedUISlot?.item is { } item)
				{
					item.SetAffixes(new[] { cfg.id }.Select(x => Item.Create(x)));
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Tries, in order, an exact id, an exact name, a name containing the text and a title
		/// containing the text. Within each step the first match in GetConfigs order wins, so a
		/// partial query returns whichever config comes first.
		/// </summary>
		static ConfigAccessor GetConfigSmart(string id)
		{
			id = id?.Trim();
			return
				Util.GetConfig(id) ??
				Util.GetConfigs().FirstOrDefault(x => x.name == id) ??
				Util.GetConfigs().FirstOrDefault(x => x.name?.Contains(id) ?? false) ??
				Util.GetConfigs().FirstOrDefault(x => x.title?.Contains(id) ?? false);
		}


		/// <summary>
		/// Overloads without a hotkey use KeyCode.None, and parameterless actions are wrapped to
		/// ignore the arguments; all of them end in the last overload, which stores the command by
		/// id.
		/// </summary>
		public void AddCommand(string id, string name, string category, System.Action action)
		{
			AddCommand(id, name, category, default(KeyCode), action);
		}

		public void AddCommand(string id, string name, string category, System.Action<string[]> action)
		{
			AddCommand(id, name, category, default, action);
		}

		public void AddCommand(string id, string name, string category, KeyCode keyCode, System.Action action)
		{
			AddCommand(id, name, category, keyCode, _ => action());
		}

		public void AddCommand(string id, string name, string category, KeyCode keyCode, System.Action<string[]> action)
		{
			commands[id] = new CommandInfo
			{
				id = id,
				name = name,
				category = category,
				keyCode = keyCode,
				action = action,
			};
		}

		/// <summary>
		/// Clears the registry and re-registers every group in a fixed order; when two groups use
		/// the same id, the later registration wins.
		/// </summary>
		void ReinitCommands()
		{
			commands.Clear();
			AddCommands_Item();
			AddCommands_System();
			AddCommands_Stage();
			AddCommands_UI();
			AddCommands_Character();
			AddCommands_Scenario();
			AddCommands_Battle();
			AddCommands_Internal();
		}

		private void LateUpdate()
		{
			// Keeps Unity's built-in developer console hidden every frame.
			UnityEngine.Debug.developerConsoleVisible = false;
		}

		private void OnGUI()
		{
			var prevMatrix = GUI.matrix;
			// Scales IMGUI uniformly by screen height over 1080, so a 1440-pixel-tall screen draws
			// at 1.333x; the previous matrix is restored afterwards.
			GUI.matrix = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one * resScale.y);
			if (commandGUIEnabled)
			{
				DrawCommandGUI();
			}

			guiWindows.Foreach(x => x.DrawWindowGUI());

			GUI.matrix = prevMatrix;
		}

		void RefreshPause()
		{
			// The game pauses while the panel or any window is open; the console alone does not
			// pause it.
			Util.game.paused = commandGUIEnabled || guiWindows.Any(x => x.enabled);
		}

		private void Update()
		{
			// No shortcut is handled unless debugging is on.
			if (!Util.isDebugging) return;
			if (Input.GetKeyDown(KeyCode.F2))
			{
				if (isConsoleVisible)
					isConsoleVisible = false;
				else
					isConsoleVisible = true;
			}

			// Pressing backquote toggles the panel. Running a hotkey command while it is held sets
			// hasRunCommand, so the release closes the panel; a release without a command leaves
			// the toggled state.
			if (Input.GetKeyDown(KeyCode.BackQuote))
			{
				SetCommandGUIEnabled(!commandGUIEnabled);
				hasRunCommand = false;
				RefreshPause();
			}

			if (Input.GetKeyUp(KeyCode.BackQuote))
			{
				if (hasRunCommand)
				{
					commandGUIEnabled = false;
				}
				RefreshPause();
			}
			if (commandGUIEnabled)
			{
				// Hotkeys fire only while the panel is open; the panel is closed before each
				// command runs so the game is unpaused for it.
				foreach (var x in commands.Values)
				{
					if (Input.GetKeyDown(x.keyCode))
					{
						commandGUIEnabled = false;
						InvokeCommand(x, null);
						hasRunCommand = true;
						UIMessageStrip.Show(x.id, 0.5f);
					}
				}
			}

			foreach (var x in guiWindows)
			{
				if (x.CheckShortcut())
				{
					x.enabled = !x.enabled;
					RefreshPause();
				}
			}
		}

		/// <summary>
		/// Runs the action, tolerating a null command or action, then marks the current session as
		/// abnormal play unless skipCheat is set. Pause is recomputed afterwards because the caller
		/// may have changed the panel state.
		/// </summary>
		void InvokeCommand(CommandInfo cmd, string[] args)
		{
			cmd?.action?.Invoke(args);
			if (!skipCheat)
			{
				if (Util.app?.data?.inningGame is { } session)
				{
					session.isUnnormalPlay = true;
				}
			}
			RefreshPause();
		}

		/// <summary>
		/// Opens the scenario delta steps away from the current one in asset order, clamped to the
		/// list ends. With no current scenario it counts from the first, so delta 1 opens index 1;
		/// an id not found gives FindIndex -1, so delta 1 opens index 0.
		/// </summary>
		void OpenScenarioDelta(int delta)
		{
			var ui = Util.CreateUIOverlay<UIScenario>();
			var scenarios = Util.assetManager.Scenario.GetAll().ToList();
			var curId = ui?.scenario?.id ?? scenarios.FirstElem()?.id;
			var idx = scenarios.FindIndex(x => x.id == curId) + delta;
			idx = Mathf.Clamp(idx, 0, scenarios.Count - 1);
			ui.OpenAndRun(
				scenarios.Elem(idx)?.id,
				onFinish: null,
				skipDialogAfterSelectOption: false
			);
		}
	}
}
