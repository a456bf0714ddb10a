/*
 * Builds the game settings panel as four tabs (graphics, audio, system, key bindings). Each tab is
 * a localized title paired with a builder that adds fields to a container. Each field reads its
 * value through a getter and writes changes through a setter on Util.app, LocalizationUtil or the
 * input manager. Refresh rebuilds every tab option. It runs on Awake, after a language change and
 * after each reset, so labels and values are re-read. Settings are saved when the panel is
 * destroyed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
	public class UIGameSettingsPanel : AgsBehaviour
	{
		/// <summary>
		/// Cache for the lazy lookup in uiTabGroup, filled on first access.
		/// </summary>
		UITabGroup _uiTabGroup;
		/// <summary>
		/// The UI tab group. <br/>
		/// 【选项卡组件。】
		/// </summary>
		public UITabGroup uiTabGroup => gameObject.FindChildOrAddComponent(ref _uiTabGroup);

		/// <summary>
		/// The tabs are built as soon as the component wakes, so the panel is usable without an
		/// explicit Refresh call.
		/// </summary>
		void Awake()
		{
			Refresh();
		}

		void OnDestroy()
		{
			// The null-conditional skips saving when no app exists, for example during teardown.
			// Otherwise, edits made in the panel persist when it closes.
			Util.app?.SaveSettings();
		}

		/// <summary>
		/// Refresh the panel.<br/>
		/// 【刷新面板。】
		/// </summary>
		public void Refresh()
		{
			// Each entry is a (title, builder) tuple; SetOptions below turns them into tab options
			// in array order.
			var list = new[]
			{
				(LocalizationUtil.Localize("图像"),
				new System.Action<Component>(
					parent =>
					{
						//分辨率
						UIFactory.AddChildDropdownField(
							parent,
							LocalizationUtil.Localize("分辨率"),
							Util.app.GetResolutionSizes(),
							x => $"{x.x}x{x.y}",
							() => Util.app.resolutionSize,
							x => Util.app.resolutionSize = x);

						//帧率
						UIFactory.AddChildDropdownField(
							parent,
							LocalizationUtil.Localize("帧率"),
							Util.app.GetResolutionFrameRates(),
							x => x.ToString(),
							() => Util.app.targetFrameRate,
							x => Util.app.targetFrameRate = x);

						//垂直同步
						UIFactory.AddChildToggleField(
							parent,
							LocalizationUtil.Localize("垂直同步"),
							Util.app.isVerticalSync,
							x => Util.app.isVerticalSync = x);

						//全屏化
						UIFactory.AddChildToggleField(
							parent,
							LocalizationUtil.Localize("全屏"),
							Util.app.fullscreen,
							b => Util.app.fullscreen = b);

						// Dictionary insertion order gives the dropdown order Low, Middle, High.
						// The labels are localized at build time, so they update only on the next
						// Refresh.
						var graphicsQualityLevels = new Dictionary<GraphicsQualityLevel, string>
						{
							{GraphicsQualityLevel.Low, LocalizationUtil.Localize("低")},
							{GraphicsQualityLevel.Middle, LocalizationUtil.Localize("中")},
							{GraphicsQualityLevel.High, LocalizationUtil.Localize("高")},
						};

						//画质
						UIFactory.AddChildDropdownField(
							parent,
							LocalizationUtil.Localize("画质"),
							graphicsQualityLevels.Keys.ToList(),
							x => graphicsQualityLevels[x],
							() => Util.app.graphicsQualityLevel,
							x => Util.app.graphicsQualityLevel = x);

						//UI缩放
						UIFactory.AddChildSliderField(
							parent,
							LocalizationUtil.Localize("UI缩放"),
							() => Util.app.uiScaleLerp,
							x => Util.app.uiScaleLerp = x);
					})),
				(LocalizationUtil.Localize("音频"),
				new System.Action<Component>(
					parent =>
					{
						//音乐音量
						UIFactory.AddChildSliderField(
							parent,
							LocalizationUtil.Localize("音乐音量"),
							() => Util.app.musicVolume,
							x => Util.app.musicVolume = x);

						//音效音量
						UIFactory.AddChildSliderField(
							parent,
							LocalizationUtil.Localize("音效音量"),
							() => Util.app.soundVolume,
							x => Util.app.soundVolume = x);
					})),
				(LocalizationUtil.Localize("系统"),
				new System.Action<Component>(
					parent =>
					{
						//语言
						UIFactory.AddChildDropdownField(
							parent,
							LocalizationUtil.Localize("语言"),
							LocalizationUtil.languages.ToList(),
							x => LocalizationUtil.Localize(x),
							() => LocalizationUtil.language,
							x =>
							{
								// The language is set before Refresh, so the rebuilt tabs localize
								// every label in the new language.
								LocalizationUtil.language = x;
								Refresh();
								// The title screen may not exist while in game, so its refresh is
								// skipped when there is no main instance.
								if (UITitle.main != null)
									UITitle.main.Refresh();
							});

						//自动瞄准
						UIFactory.AddChildToggleField(
							parent,
							LocalizationUtil.Localize("自动瞄准"),
							Util.app.settings.autoAim,
							x => Util.app.settings.autoAim = x);

						//自动射击
						UIFactory.AddChildToggleField(
							parent,
							LocalizationUtil.Localize("自动射击"),
							Util.app.settings.autoShoot,
							x => Util.app.settings.autoShoot = x);

						//伤害数值不透明度
						UIFactory.AddChildSliderField(
							parent,
							LocalizationUtil.Localize("伤害数字不透明度"),
							() => Util.app.settings.damageTextAlpha,
							x => Util.app.settings.damageTextAlpha = x);

						//发射物不透明度
						UIFactory.AddChildSliderField(
							parent,
							LocalizationUtil.Localize("发射物不透明度"),
							() => Util.app.settings.playerProjectileAlpha,
							x => Util.app.settings.playerProjectileAlpha = x);

						//重置游戏设置
						UIFactory.AddChildButtonField(
							parent,
							LocalizationUtil.Localize("重置游戏设置"),
							LocalizationUtil.Localize("重置"),
							() =>
							{
								// The cancel callback is empty, so declining only closes the
								// message box.
								Util.OpenUIMessageBox(LocalizationUtil.Localize("确定要重置游戏设置吗？"), () =>
								{
									// The file is deleted first so the following load falls back
									// to defaults. Refresh then makes the controls show those
									// reset values.
									Util.app.DeleteSettingsDataFile();
									Util.app.LoadAndApplySettingsData();
									Refresh();
								}, () => { });
							});

						//重置游戏进度
						UIFactory.AddChildButtonField(
							parent,
							LocalizationUtil.Localize("重置游戏进度"),
							LocalizationUtil.Localize("重置"),
							() =>
							{
								// Deleting the save data takes two confirmations; declining either
								// box leaves the data untouched.
								Util.OpenUIMessageBox(LocalizationUtil.Localize("确定要重置游戏存档吗？<color=red>这将丢失所有游戏进度，包括局外成长的进度。</color>"),
									() =>
									{
										Util.OpenUIMessageBox(LocalizationUtil.Localize("再次确认，确定要重置游戏存档吗？<color=red>这将丢失所有游戏进度，包括局外成长的进度。</color>"), () =>
										{
											Util.app.DeleteDataFile();
											// skipTitle is set before the reload, so the restarted
											// app goes past the title screen.
											App.skipTitle = true;
											AppEntry.ReloadApp();
										}, () => { });
									},
									() => { });
							});
					})),
				(LocalizationUtil.Localize("按键"),
				new System.Action<Component>(
					parent =>
					{
						// Removing spacing applies only when the container has a vertical layout
						// group; otherwise the step is skipped.
						parent.GetComponent<VerticalLayoutGroup>()?.With(x =>
						{
							x.spacing = 0;
						});

						//重置按键绑定
						UIFactory.AddChildButtonField(
							parent,
							LocalizationUtil.Localize("重置按键绑定"),
							LocalizationUtil.Localize("重置"),
							() =>
							{
								Util.OpenUIMessageBox(LocalizationUtil.Localize("确定要重置按键绑定吗？"), () =>
								{
									Util.inputManager.ResetBindings();
									Refresh();
								}, () => { });
							})
							.With(x =>
							{
								// The reset button keeps its own width and gets extra bottom
								// padding, setting it apart from the binding grid below.
								x.SetFieldForceExpandWidth(false);
								x.SetLabelMinWidth(150);
								x.layoutGroup.padding.bottom = 30;
								x.layoutGroup.padding.right = 90;
							});

						//按键绑定
						Util.inputManager.GetRebindableActionAndDisplayNames()
							.Select((x, i) => (x, i))
							.GroupBy(x => x.Item2 / 2)
							.Foreach(g =>
							{
								// Bindings are grouped by index / 2, so each horizontal row holds
								// two. For example, indices 0 and 1 share row 0 and indices 2 and
								// 3 share row 1. An odd count leaves the last row with a single
								// button.
								var horizontalLayoutGroup = UIFactory.HorizontalLayoutGroup();
								parent.AddChildUI(horizontalLayoutGroup);

								g.Foreach(kv =>
								{
									var action = kv.x;

									// The button is only known after the field is created; it is
									// assigned in the With callback below, before any click can
									// run the rebind lambda.
									UIButton button = null;

									//设置按键显示文本
									string GetKeyDisplayText()
									{
										var result = "";
										// action.index picks one binding of the action, so an
										// action with several bindings can show them separately.
										var binding = action.action.bindings[action.index];
										// Four mouse and space display strings are replaced with
										// localized names; any other key shows its raw display
										// string.
										switch (binding.ToDisplayString())
										{
											case "LMB":
												result = LocalizationUtil.Localize("鼠标左键");
												break;
											case "RMB":
												result = LocalizationUtil.Localize("鼠标右键");
												break;
											case "MMB":
												result = LocalizationUtil.Localize("鼠标中键");
												break;
											case "Space":
												result = LocalizationUtil.Localize("空格");
												break;
											default:
												result = binding.ToDisplayString();
												break;
										}

										return result;
									}

									UIFactory.AddChildButtonField(
											horizontalLayoutGroup,
											LocalizationUtil.Localize(action.displayName),
											GetKeyDisplayText(),
											() =>
											{
												//开始重新绑定，交给InputManager，防止由于run()没删除在菜单里触发重置锁死界面
												button.SetText("请按键...");
												// The rebind is handled by the input manager. Both
												// cancel and complete re-read the current binding,
												// so the button never keeps the prompt text.
												Util.inputManager.Rebind(action.action, action.index,
													onCancel: () =>
													{
														button.SetText(GetKeyDisplayText());
													},
													onComplete: () => { 
														button.SetText(GetKeyDisplayText());
													});
											})
										.With(x =>
										{
											x.SetMinWidth(300);
											x.SetFieldForceExpandWidth(true);
											x.layoutGroup.padding.right = 50;
											x.SetLabelMinWidth(150);

											// The button component is taken from the field so the
											// click handler can update its text.
											button = x.field.GetComponent<UIButton>();

											button.GetComponent<HorizontalLayoutGroup>().With(le =>
											{
												le.padding.left=0;
												le.padding.right=0;
											});
										});
								});
							});

						//手柄震动
						UIFactory.AddChildToggleField(
							parent,
							LocalizationUtil.Localize("手柄震动"),
							Util.app.settings.gamepadShake,
							x => Util.app.settings.gamepadShake = x);
					})),
			};

			uiTabGroup.SetOptions(list.Select((x, i) => TabOption.Create(x.Item1, "default", container =>
			{
				// The container is cleared before building, so running a builder again replaces
				// its fields instead of duplicating them.
				container.transform.DestroyImmediateChildren();
				x.Item2?.Invoke(container);
			})).ToList());
		}
	}
}
