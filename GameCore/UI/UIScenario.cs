/*
 * Runs a scenario script inside an overlay. OpenAndRun records the scenario and npc, adds one item
 * with the scenario id to the player, clears the meta values and picks the dialog or story text
 * box; for ending scenarios it also switches to an autoplaying layout. Open then shows the picture
 * and title and starts the first section as a coroutine, which runs command nodes through
 * ScenarioCommandContext and says text nodes through the active text box. Commands can fill
 * menuOptions, which RefreshMenu turns into buttons; text waits while the option group is visible,
 * and a click hides it. Close stops every coroutine and fires the one-shot finish callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Febucci.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using grid_t = UnityEngine.Vector3Int;


namespace GameCore
{
	/// <summary>
	/// 剧本（剧情 UI）
	/// </summary>
	public class UIScenario : UIOverlay
	{
		/// <summary>
		/// Assigned in Awake, so it refers to the instance that woke most recently.
		/// </summary>
		public static UIScenario currentUIScenario { get; private set; }

		public Image pictureImage => this.FindChild(ref _pictureImage, "pictureImage");
		public UIInventoryItemDetail uiItemDetail => this.FindChildOrAddComponent(ref _uiItemDetail, "uiItemDetail");

		public UIDialogBox textBox_dialogMode => this.FindChildOrAddComponent(ref _textBox_dialogMode, "textBox_dialogMode");
		public UIDialogBox textBox_storyMode => this.FindChildOrAddComponent(ref _textBox_storyMode, "textBox_storyMode");
		public TMP_Text titleText => this.FindChild(ref _titleText, "titleText");

		public UIHudStatPanel uiHudStatPanel => this.FindChildOrAddComponent(ref _uiHudStatPanel, "uiHudStatPanel");

		[SerializeField] Image _pictureImage;
		[SerializeField] UIInventoryItemDetail _uiItemDetail;

		[SerializeField] UIDialogBox _textBox_dialogMode;
		[SerializeField] UIDialogBox _textBox_storyMode;
		[SerializeField] TMP_Text _titleText;
		[SerializeField] UIHudStatPanel _uiHudStatPanel;

		public RectTransform optionGroup => this.FindChild(ref _optionGroup, "optionGroup");
		/// <summary>
		/// Looked up under optionGroup rather than this object; RefreshMenu uses it as the template
		/// for every option button.
		/// </summary>
		public Button optionPrefab => optionGroup.FindChild(ref _optionPrefab, "optionPrefab");
		public Button inventoryButton => this.FindChild(ref _inventoryButton, "inventoryButton");
		public RectTransform bg => this.FindChild(ref _bg, "bg");
		public RectTransform bgDecoration => this.FindChild(ref _bgDecoration, "bgDecoration");
		public RectTransform blurBg => bg.FindChild(ref _blurBg, "blurBg");
		public Image coverBg => bg.FindChild(ref _coverBg, "coverBg");

		[SerializeField] RectTransform _optionGroup;
		[SerializeField] Button _optionPrefab;
		[SerializeField] Button _inventoryButton;
		[SerializeField] RectTransform _bg;
		[SerializeField] RectTransform _bgDecoration;
		[SerializeField] RectTransform _blurBg;
		[SerializeField] Image _coverBg;


		public string scenarioId { get; private set; }
		/// <summary>
		/// Both are resolved again on each access from scenarioId, so they follow the id as soon as
		/// OpenAndRun assigns it.
		/// </summary>
		public ConfigAccessor config => Util.GetConfig(scenarioId);
		public ScenarioData scenario => Util.assetManager.Scenario.Get(scenarioId);

		[DebugInfo]
		public string debugScenarioString => scenario?.ToString();

		[ShowMembersInInspector]
		public List<MenuOption> menuOptions { get; set; } = new();

		/// <summary>
		/// Keys are objects: the generic readers look up by string, so they only find values stored
		/// under an equal string key.
		/// </summary>
		public Dictionary<object, object> metaDict { get; set; } = new();

		public bool isRunning { get; private set; }

		public Npc npc { get; private set; }

		protected override void Awake()
		{
			base.Awake();

			inventoryButton.Bind(ValueExtension.AddRichTagSpriteName("ui_inventoryButtonIcon"), () => Util.OpenUIInventoryOverlay());

			uiItemDetail.allowShortcutSelect = true;

			currentUIScenario = this;
		}


		/// <summary>
		/// 打开 UI 并开始运行剧本
		/// </summary>
		public void OpenAndRun(string scenarioId, Npc npc, bool isDialogMode = false)
		{
			this.scenarioId = scenarioId;
			this.npc = npc;
			this.isDialogMode = isDialogMode;

			if (this.scenarioId != null)
			{
				// Adds one item per run, so running the same scenario twice adds two; a null id
				// adds nothing.
				Util.player.AddItem(this.scenarioId, 1);
			}

			// Cleared on each run so values written by an earlier run's commands are not seen by
			// this one.
			metaDict.Clear();

			pictureImage.SetActive(false);
			uiItemDetail.SetActive(false);

			// Runs before InitAsEnding, so the ending settings are applied to the story text box
			// after its Init call.
			SetIsDialogMode(isDialogMode);

			var isEnding = Util.GetConfig(scenarioId)?.isEndingScenario == true;
			if (isEnding)
			{
				InitAsEnding();
			}

			// Set before Open, because Open starts the first section.
			isRunning = true;

			Open();
		}

		/// <summary>
		/// 打开 UI 并开始运行剧本; 剧本结束时调用 onFinish; skipDialogAfterSelectOption 时选了选项后不再显示对话
		/// </summary>
		public void OpenAndRun(string scenarioId, Action onFinish = null, bool skipDialogAfterSelectOption = false)
		{
			// These three values are set only by this overload; the other overload leaves them as
			// they are, and Close clears onFinish and the skip flag.
			this.onFinish = onFinish;
			this.skipDialogAfterSelectOption = skipDialogAfterSelectOption;
			selectedOption = false;
			OpenAndRun(scenarioId, (Npc)null);
		}

		Action onFinish;
		bool skipDialogAfterSelectOption;
		/// <summary>
		/// Becomes true on any option click in RefreshMenu; with skipDialogAfterSelectOption set,
		/// it suppresses every later text node until this overload resets it.
		/// </summary>
		bool selectedOption;

		void InitAsEnding()
		{
			bgDecoration.SetActive(false);
			uiHudStatPanel.SetActive(false);
			titleText.SetActive(false);

			// Ending layout: 0.05 seconds per normal character, autoplay on and typing sound off.
			textBox_storyMode.typewriter.waitForNormalChars = 0.05f;
			textBox_storyMode.autoplay = true;
			textBox_storyMode.checkTypingSoundEnabled = () => false;
		}

		/// <summary>
		/// Chosen from isDialogMode, so it only points at the right box after SetIsDialogMode has
		/// run.
		/// </summary>
		public UIDialogBox textBox => isDialogMode ? textBox_dialogMode : textBox_storyMode;

		public Button continueButton => textBox?.continueButton;
		public bool continueButtonActive
		{
			get => continueButton?.GetActiveSelf() == true;
			set => continueButton?.SetActive(value);
		}

		public bool isDialogMode { get; private set; }

		public void SetIsDialogMode(bool v = true)
		{
			isDialogMode = v;

			// Dialog mode uses the blur background and the dialog box; story mode uses the cover
			// and the story box.
			blurBg.SetActive(v);
			coverBg.SetActive(!v);
			textBox_dialogMode.SetActive(v);
			textBox_storyMode.SetActive(!v);

			textBox.Init();
			// Gives the continue button focus, so keyboard and gamepad input reach it.
			Util.SetSelectedUI(textBox?.continueButton?.gameObject);
			ShowPicture();
		}

		void ShowPicture()
		{
			// Falls back to pic_noimage when there is no config or its pictureId is empty.
			if (config?.pictureId.IsNotNullOrEmpty() == true)
			{
				ShowPicture(config?.pictureId);
			}
			else
			{
				ShowPicture("pic_noimage");
			}
		}

		public override void Open()
		{
			base.Open();

			ShowPicture();

			titleText.SetText(config?.localizedTitle);

			// Starts with the first section. If there is none, the routine runs no nodes and
			// invokes its callback right away.
			var section = scenario?.sections?.Elem(0);
			StartRunSection(section);
		}

		public override void Close()
		{
			base.Close();
			StopAllCoroutines();
			isRunning = false;
			// The callback is taken and cleared before it runs, so a callback that calls
			// OpenAndRun again can set a new onFinish without it being wiped.
			var finish = onFinish;
			onFinish = null;
			skipDialogAfterSelectOption = false;
			finish?.Invoke();
		}



		/// <summary>
		/// 当前播放的节点的 ID
		/// </summary>
		public string currentSectionId { get; private set; }

		public void ShowPicture(string pictureId)
		{
			var picture = Util.assetManager.Picture.Get(pictureId);
			ShowPicture(picture);
		}

		public void ShowPicture(Sprite picture)
		{
			// The new sprite is set only once hiding completes. The cover is dimmed to 0.6 alpha
			// when a picture exists and is fully opaque when the picture is null.
			pictureImage.Hide(false, () =>
			{
				pictureImage.SetSprite(picture);
				coverBg.SetAlpha((picture != null) ? 0.6f : 1f);
				pictureImage.Show();
			});
		}

		public ScenarioSectionData GetSection(string sectionId)
		{
			// Returns the first section with a matching id, or null when there is no match or no
			// scenario.
			return scenario?.sections?.FirstOrDefault(x => x.id == sectionId);
		}

		public Coroutine StartRunSection(string sectionId)
		{
			return StartRunSection(GetSection(sectionId));
		}

		public Coroutine StartRunSection(ScenarioSectionData section, Action onFinish = null)
		{
			// Started on this component, so Close's StopAllCoroutines ends it.
			return StartCoroutine(RunSectionRoutine(section, onFinish));
		}

		public IEnumerator RunSectionRoutine(ScenarioSectionData section, Action onFinish = null)
		{
			// Starting another section overwrites this id. For example, if section A starts
			// section B, A sees "B" at its next node check and stops without invoking its
			// onFinish.
			currentSectionId = section?.id;

			ClearMenuOptions();

			for (int i = 0; i < (section?.nodes?.Count ?? 0); i++)
			{
				var node = section.nodes[i];

				if (currentSectionId != section?.id)
				{
					yield break;
				}

				if (node.isCommand)
				{
					var ctx = ScenarioCommandContext.CreateFromNode(this, node);
					yield return ctx.RunRoutine();
				}
				else
				{
					// 等待选项还原
					while (optionGroup.GetActiveSelf())
					{
						// Options added by a command keep the group active until one is clicked,
						// so the text is held back until then.
						yield return null;
					}
					// Once an option has been picked in skip mode, text nodes are skipped but
					// command nodes still run.
					if (skipDialogAfterSelectOption && selectedOption)
						continue;
					yield return textBox.SayRoutine(LocalizationUtil.Localize(node.text), !isDialogMode);
				}

			}

			// 等待选项还原
			while (optionGroup.GetActiveSelf())
			{
				yield return null;
			}

			// Reached only when every node ran and no other section took over.
			onFinish?.Invoke();
		}

		public IEnumerator Say(params string[] messages)
		{
			// The temporary section has no id, so currentSectionId is null while it runs.
			var section = new ScenarioSectionData
			{
				nodes = messages?.Select(x => new ScenarioNodeData(x)).ToList(),
			};
			yield return RunSectionRoutine(section);
		}
		/// <summary>
		/// Replaces the current options and waits until one is clicked; the click handler in
		/// RefreshMenu also hides the group and sets selectedOption.
		/// </summary>
		public IEnumerator ShowOptions(params (string text, Action action)[] options)
		{
			bool clicked = false;

			ClearMenuOptions();

			foreach (var option in options.EmptyIfNull())
			{
				AddMenuOption(new MenuOption
				{
					text = option.text,
					interactable = true,
					action = () =>
					{
						option.action?.Invoke();
						clicked = true;
					},
				});
			}

			// The option's own action runs before clicked becomes true, so the action has finished
			// before this routine resumes.
			yield return new WaitUntil(() => clicked);
		}

		/// <summary>
		/// 设置对话框的头像
		/// </summary>
		public void SetPortrait(string portraitId)
		{
			var sprite = Util.assetManager.Sprite.Get(portraitId);
			textBox.portraitImage.SetSprite(sprite);
			// The portrait is hidden when no sprite is found for the id.
			textBox.portraitImage.SetShowHide(sprite != null);
		}

		public void ClearMenuOptions()
		{
			menuOptions.Clear();
			RefreshMenu();
		}

		public void AddMenuOption(MenuOption option)
		{
			menuOptions.Add(option);
			RefreshMenu();
		}

		GameObject selectedGameObject => EventSystem.current?.currentSelectedGameObject;

		/// <summary>
		/// 目前是不是选中了选项
		/// </summary>
		bool selectedAnyMenuOption => selectedGameObject?.transform.parent == optionGroup?.transform;

		/// <summary>
		/// 刷新选项
		/// </summary>
		void RefreshMenu()
		{
			// No options hides the group, which releases routines waiting on it.
			optionGroup.SetActive(menuOptions?.Count > 0);
			uiItemDetail?.Hide();
			uiHudStatPanel?.SetCharacter(Util.playerCharacter);

			UIButton firstSel = null;
			optionPrefab.RefreshElements(
				menuOptions?.Count ?? 0,
				optionGroup.transform,
				(e, i) =>
				{
					var option = menuOptions[i];
					var ui = e.Bind(
						option.text,
						i == 0 ? (Func<UnityEngine.InputSystem.InputAction>)(() => selectedAnyMenuOption ? null : Util.inputManager.uiCancelAction) : null,
						() =>
						{
							// Order matters: the action runs first, then the group hides
							// (releasing waiting routines), then selectedOption is set.
							option.action?.Invoke();
							optionGroup.SetActive(false);
							selectedOption = true;
						}
					);
					ui.shortcutIsSelectOnly = true;
					ui.interactable = option.interactable;
					// The detail panel is shown only for options with description items, and its
					// items are refreshed either way.
					ui.onSelect = () =>
					{
						if (option.descriptionItems.IsNullOrEmpty())
						{
							uiItemDetail?.Hide();
						}
						else
						{
							uiItemDetail?.Show();
						}
						uiItemDetail?.SetItems(option.descriptionItems);
					};

					if (ui.interactable && firstSel == null)
					{
						firstSel = ui;
					}
				}
			);
			// The first interactable option gets focus. onSelect is called by hand so the detail
			// panel matches it; with no interactable option nothing is selected.
			firstSel?.Select(true);
			firstSel?.onSelect?.Invoke();
		}

		#region meta

		public T GetOrSetMeta<T>(string id, Func<T> create)
		{
			// Also taken when a value exists but is not a T: for example, an int stored under "x"
			// is replaced by the created value when it is read as a string.
			if (!TryGetMeta<T>(id, out var result))
			{
				result = create();
				SetMeta(id, result);
			}
			return result;
		}

		public bool TryGetMeta<T>(string id, out T result)
		{
			// A stored value of the wrong type counts as missing and yields default.
			if (TryGetMeta(id, out var obj) && obj is T t)
			{
				result = t;
				return true;
			}
			result = default;
			return false;
		}
		public bool TryGetMeta(string id, out object result)
		{
			return metaDict.TryGetValue(id, out result);
		}
		public void SetMeta(object id, object value)
		{
			metaDict[id] = value;
		}
		#endregion
		public class MenuOption
		{
			public string text;
			public bool interactable;
			[ShowMembersInInspector]
			public Item[] descriptionItems;
			public Action action;
		}
	}
}
