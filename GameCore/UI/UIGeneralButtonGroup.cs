using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace GameCore
{
    /// <summary>
    /// The side buttons of the title and game-over screens (gallery, settings, mods, leaderboard, ...),
    /// made from a template child.
    /// </summary>
    public class UIGeneralButtonGroup : AgsBehaviour
    {
        Button _buttonPrefab;
        public Button buttonPrefab => FindChild(ref _buttonPrefab, "buttonPrefab");
        HorizontalOrVerticalLayoutGroup _layoutGroup;
        public HorizontalOrVerticalLayoutGroup layoutGroup
        {
            get
            {
                if (!_layoutGroup) _layoutGroup = GetComponent<HorizontalOrVerticalLayoutGroup>();
                if (!_layoutGroup) _layoutGroup = gameObject.AddComponent<VerticalLayoutGroup>();
                return _layoutGroup;
            }
        }

        readonly List<MenuOption> options = new();

        void Add(string text, Action action) => options.Add(new MenuOption(text, action));

        public void ClearOptions() => options.Clear();

        public void AddGalleryOption() => Add("图鉴".Localize(), () => Util.OpenUIOverlayWithTransition<UIGalleryOverlay>());

        public void AddGameSettingsOption() => Add("游戏设置".Localize(), () => Util.OpenUIOverlayWithTransition<UIGameSettings>());

        public void AddModOption() => Add("模组".Localize(), Util.OpenUIWorkshop);

        public void AddCreditsOption() => Add("制作人员".Localize(), () => Util.OpenUIMessageBox("制作人员名单".Localize()));

        public void AddQuitOption() => Add("退出游戏".Localize(), () =>
            Util.OpenUIMessageBox("确定要退出游戏吗？".Localize(), () => { Application.Quit(); }, () => { }));

        public void AddLeaderboardOption() =>
            Add(BuiltinSpriteIds.ui_leaderboardIcon.AddRichTagSpriteName() + "排行榜".Localize(), () => Util.app.OpenUILeaderboard());

        public void AddSocialOption() => Add("社区".Localize(), () => Application.OpenURL(Util.qqChannelUrl));

        public void AddWishlistOptionIfNotReleaseVersion()
        {
            if (!Util.isReleaseVersion) Add("添加愿望单".Localize(), Util.OpenUrlToStore);
        }

        public void Refresh() =>
            buttonPrefab.RefreshElements(options.Count, transform, (e, i) => e.Bind(options[i].text, options[i].getShortcut, options[i].action));
    }
}
