using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static GameCore.UIFactory;
using Image = UnityEngine.UI.Image;

namespace GameCore
{
	public class UIHud : UIOverlay
	{
		/// <summary>
		/// Main hud. <br/>
		/// 【主Hud。】
		/// </summary>
		public static UIHud main { get; private set; }

		Button _pauseButton;
		/// <summary>
		/// The pause button. <br/>
		/// 【暂停按钮。】
		/// </summary>
		public Button pauseButton => gameObject.FindChild(ref _pauseButton, nameof(pauseButton));

		UIBar _bossHpBar;
		/// <summary>
		/// UI to show boss hp. <br/>
		/// 【显示Boss血量的UI。】
		/// </summary>
		public UIBar bossHpBar => gameObject.FindChildOrAddComponent(ref _bossHpBar, nameof(bossHpBar));

		TMP_Text _stageNumberText;
		/// <summary>
		/// Text to show stage numer. <br/>
		/// 【显示阶段数字的文本。】
		/// </summary>
		public TMP_Text stageNumberText => gameObject.FindChild(ref _stageNumberText, nameof(stageNumberText));

		Button _testerButton;
		/// <summary>
		/// Button to tester. <br/>
		/// 【问题追踪按钮。】
		/// </summary>
		public Button testerButton => gameObject.FindChild(ref _testerButton, nameof(testerButton));

		TMP_Text _demoHint;
		/// <summary>
		/// Text to show demo hint.<br/>
		/// 【显示测试版本提示的文本。】
		/// </summary>
		public TMP_Text demoHint => gameObject.FindChild(ref _demoHint, nameof(demoHint));

		RawImage _lightShadowImage;
		/// <summary>
		/// Image of light shadow.<br/>
		/// 【光影图。】
		/// </summary>
		public RawImage lightShadowImage => gameObject.FindChild(ref _lightShadowImage, nameof(lightShadowImage));

		UIPopupMenu _uiPopupMenu;
		/// <summary>
		/// The UI pop up menu.<br/>
		/// 【弹出式菜单UI。】
		/// </summary>
		public UIPopupMenu uiPopupMenu => gameObject.FindChildOrAddComponent(ref _uiPopupMenu, nameof(uiPopupMenu));

		UIHudStatPanel _uiHudStatPanel;
		/// <summary>
		/// Hud stat panel.<br/>
		/// 【Hud面板状态。】
		/// </summary>
		public UIHudStatPanel uiHudStatPanel => gameObject.FindChildOrAddComponent(ref _uiHudStatPanel, nameof(uiHudStatPanel));

		RectTransform _mobileInput;
		/// <summary>
		/// The mobile input hud.<br/>
		/// 【移动端虚拟按键区域。】
		/// </summary>
		public RectTransform mobileInput => gameObject.FindChild(ref _mobileInput, nameof(mobileInput));

		RectTransform _uiHudStageNamePanel;
		/// <summary>
		/// The panel shows current stage name.<br/>
		/// 【当前阶段名字面板。】
		/// </summary>
		public RectTransform uiHudStageNamePanel => gameObject.FindChild(ref _uiHudStageNamePanel, nameof(uiHudStageNamePanel));

		TMP_Text _uiHudStageNameText;
		/// <summary>
		/// The Text shows current stage name.<br/>
		/// 【显示当前阶段名字的文本。】
		/// </summary>
		public TMP_Text uiHudStageNameText => uiHudStageNamePanel.FindChild(ref _uiHudStageNameText, nameof(uiHudStageNameText));

		UIPassStageProgressBar _passStageProgressBar;
		/// <summary>
		/// Progress bar of passing stage.<br/>
		/// 【通过关卡进度条。】
		/// </summary>
		public UIPassStageProgressBar passStageProgressBar => gameObject.FindChildOrAddComponent(ref _passStageProgressBar, nameof(passStageProgressBar));

		Image _nearDeathHint;
		/// <summary>
		/// Hint image shows near death.<br/>
		/// 【濒死提示Image。】
		/// </summary>
		public Image nearDeathHint => gameObject.FindChild(ref _nearDeathHint, nameof(nearDeathHint));

		/// <inheritdoc />
		protected override void Awake()
		{
			base.Awake();

			main = this;

			lightShadowImage.material = new Material(Shader.Find("LightShadow"));
			lightShadowImage.material.color = ThemeColors.lightShadow;

			//显示光影图
			lightShadowImage.SetActive(true);

			uiHudStatPanel?.SetCharacter(Util.playerCharacter);

			//根据平台启用或禁用虚拟按键
			mobileInput.SetActive(Application.isMobilePlatform);

			//阶段标签
			stageNumberText?.SetText($"{BuiltinSpriteIds.ui_stageIcon.AddRichTagSpriteName()} {Util.game.currentStageNumber}",true);

			//调试模式提供跳关按钮
			testerButton.SetActive(Util.isDebugging)
				.Bind("dev", () =>
				{
					Tester.main.SetCommandGUIEnabled(true);
			});
		}

		/// <summary>
		/// 显示
		/// </summary>
		public override void Open()
		{
			base.Open();

			transform.localPosition = Vector3.zero;

			//暂停按钮
			pauseButton.Bind("ui_pauseButtonIcon".AddRichTagSpriteName(), () =>
			{
				Util.game.TryOpenUIPause();
			});

			//控制器
			gameObject.SetUpdater("UpdateShortcut", () =>
			{
				//遇到菜单打开的时候Esc关闭菜单
				if (Util.inputManager.pauseAction.triggered 
					&& UIOverlay.currentUIOverlay == this
					&& UIScreenTransition.current == null
					)
				{
					Util.game.TryOpenUIPause();
				}
			});

			//由于中文使用了形近字替代，所以此提示语句需要翻译为英文
			demoHint.SetText(LocalizationUtil.Localize("当前为演示版本，不代表最终质量"),true);

			//根据测试版本显示提示
			demoHint.SetActive(Util.isDemoVersion);

			//状态栏
			uiHudStatPanel.statPanel.allowNavigation = false;
			uiHudStatPanel.statPanel.checkCanShowUIItemDetail = () => !Util.isBattling;

			bossHpBar.color = ThemeColors.hp;
			bossHpBar.SetActive(false);

			uiPopupMenu.enabled = true;

			mobileInput.SetActive(Application.isMobilePlatform);

			uiHudStageNamePanel.SetActive(false);
		}

		/// <summary>
		/// Show stage name for a while.<br/>
		/// 【显示关卡名字。】
		/// </summary>
		/// <param name="stageName">阶段名字</param>
		public void ShowStageName(string stageName)
		{
			uiHudStageNameText?.SetText(stageName,true);
			uiHudStageNamePanel?.Show();

			gameObject.SetUpdaterForSecondsUnscaled("hideStageName", 3, null, () =>
			{
				uiHudStageNamePanel?.Hide();
			});
		}
	}
}
