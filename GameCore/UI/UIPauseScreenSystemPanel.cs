/*
 * Builds the system tab of the pause menu. One entry opens the game settings panel. The other
 * entries run actions: a view-only map, feedback, the leaderboard, a store link outside release
 * builds, and a confirmed return to the title screen or quit. Refresh runs in Awake and again on
 * language change so labels are re-localized.
 */
using TMPro;
using UnityEngine;

namespace GameCore
{
    public class UIPauseScreenSystemPanel : AgsBehaviour
    {
        private UITabGroup _uiTabGroup;

        public UITabGroup uiTabGroup => GetComponentOrFind(ref _uiTabGroup, "uiTabGroup");

        void Awake()
        {
            Refresh();
            this.ListenEvent(LocalizationUtil.onChangeLanguage, () => Refresh());
        }
        
        void Refresh()
        {
            uiTabGroup.SetOptions(new[]
            {
                TabOption.Create<UIGameSettingsPanel>("游戏设置".Localize(), c => { }),
                TabOption.Create("地图".Localize(), () =>
                {
                    // The map entry does nothing when there is no game or no map.
                    if (Util.game?.gameMap == null)
                        return;
                    Util.OpenUIOverlayWithTransition<UIGameMap>(ui => { ui.isViewOnly = true; });
                }),
                TabOption.Create("反馈".Localize(), () => { Util.OpenUIFeedback(); }),
                TabOption.Create("排行榜".Localize(), () => { Util.app.OpenUILeaderboard(); }),
                !Util.isReleaseVersion ? TabOption.Create("添加愿望单".Localize(), () =>
                {
                    Singleton<AgsSteamManager>.Instance.OpenUrlToStore();
                }) : null,
                TabOption.Create("标题界面".Localize(), () =>
                {
                    // Returning to the title and quitting both go through a confirmation box whose
                    // cancel handler does nothing.
                    Util.OpenUIMessageBox("确定要返回标题界面吗？".Localize(), () => { Util.app.LoadTitleScreenWithTransition(); },
                        () => { });
                }),
                TabOption.Create("退出游戏".Localize(), () =>
                {
                    Util.OpenUIMessageBox("确定要退出游戏吗？".Localize(), () => { Application.Quit(); }, () => { });
                }),
            });
        }
    }
}
