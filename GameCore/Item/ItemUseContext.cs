/*
 * Carries the using character, its UI and the used item. Changes the user's item counts, then pops
 * a UI effect showing the item and a message.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Scripting;

namespace GameCore
{
    public struct ItemUseContext
    {
        public Character user;
        public UIUseItem ui;
        public Item item;

        public void ShowUIUseItemMessage(string msg)
        {
            // Copied to a local because the lambda in this struct cannot capture `this`.
            var item = this.item;
            Util.CreateUIEffect<UIUseItem>(ui =>
            {
                ui.SetItem(item);
                ui.SetMessage($"{item.displayName}\n{msg}");
            });
        }

        [UIEffect]
        public void AddItemAndShowUIUseItemMessage(string itemId, double count, string msg = null)
        {
            user.AddItem(itemId, count);
            // A given `msg` is prefixed with a comma. The sign of `count` picks the gain or loss
            // template, and the amount shown is always absolute.
            var extraMsg = (msg != null ? msg + ", " : null) +
                           (count > 0
                               ? LocalizationUtil.Localize("获得了{0}x{1}").TryFormat(Util.GetConfig(itemId)
                                       ?.iconRichTextAndDisplayName,
                                   Util.FormatCount(Math.Abs(count)))
                               : LocalizationUtil.Localize("失去了{0}x{1}").TryFormat(Util.GetConfig(itemId)
                                       ?.iconRichTextAndDisplayName,
                                   Util.FormatCount(Math.Abs(count))));
            ShowUIUseItemMessage(extraMsg);
        }

        public void MultiplyItemCountAndShowUIUseItemMessage(string itemId, double mul)
        {
            // Example: holding 10 with mul 3 adds 20. With mul 0.5 it adds -5, which uses the loss
            // template.
            var add = user.GetItemCount(itemId) * (mul - 1);
            AddItemAndShowUIUseItemMessage(itemId, add, LocalizationUtil.Localize("数量x{0}").TryFormat(mul));
        }
    }
}
