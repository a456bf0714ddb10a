/*
 * Provides a fixed set of built-in sprite identifiers as static string properties, where each
 * identifier is the property's own name. Every getter calls Get, and the CallerMemberName
 * attribute fills Get's parameter with the name of the calling property, so ui_lockIcon yields
 * "ui_lockIcon". Renaming a property therefore changes the identifier it returns, and any code or
 * asset that matches on that string must follow.
 */
using System.Runtime.CompilerServices;

namespace GameCore
{
    public static class BuiltinSpriteIds
    {
        /// <summary>
        /// Each getter runs Get on every access and returns a string identical to its member name.
        /// Adding an identifier only takes another property declared in this same form.
        /// </summary>
        public static string ui_lockIcon_grayout => Get();
        public static string ui_lockIcon => Get();
        public static string ui_unknown => Get();
        public static string ui_noImage => Get();
        public static string ui_stageIcon => Get();
        public static string ui_settleRating_s => Get();
        public static string ui_settleRating_aplus => Get();
        public static string ui_settleRating_a => Get();
        public static string ui_settleRating_b => Get();
        public static string ui_settleRating_c => Get();
        public static string ui_dot => Get();
        public static string ui_empty => Get();
        public static string ui_barBg => Get();
        public static string ui_barFill => Get();
        public static string ui_button => Get();
        public static string ui_buttonOn => Get();
        public static string ui_buttonPressed => Get();
        public static string ui_buttonSelected => Get();
        public static string ui_buttonDisabled => Get();
        public static string ui_closeButtonIcon => Get();
        public static string ui_smallButton => Get();
        public static string ui_smallButtonOn => Get();
        public static string ui_smallButtonPressed => Get();
        public static string ui_smallButtonSelected => Get();
        public static string ui_smallButtonDisabled => Get();
        public static string ui_toggleCrossmark => Get();
        public static string ui_toggleCheckmark => Get();
        public static string ui_rarityIcon => Get();
        public static string ui_talentLine => Get();
        public static string ui_sealLine => Get();
        public static string ui_sealPoint => Get();
        public static string ui_sealPointHasSlot => Get();
        public static string ui_talentPoint => Get();
        public static string ui_exp => Get();
        public static string ui_level => Get();
        public static string ui_mapNodeBg => Get();
        public static string ui_leaderboardIcon => Get();
        public static string ui_star1 => Get();
        public static string ui_starMax => Get();
        public static string ui_hp => Get();
        public static string ui_mp => Get();
        public static string ui_danger => Get();
        public static string ui_inventoryBackpackCellBg => Get();
        public static string ui_inventoryCellBg => Get();
        public static string ui_passStageProgressGoalWin => Get();
        public static string ui_passStageProgressGoalLose => Get();
        public static string ui_progressBarFillWhite => Get();
        public static string ui_progressBarFillWhiteFullRating => Get();
        /// <summary>
        /// Follows the same rule as the ui_ entries, so its value includes the portrait_ prefix
        /// exactly as the name spells it.
        /// </summary>
        public static string portrait_playerChr_unknown => Get();

        /// <summary>
        /// Returns whatever name it receives. The properties above leave the argument out so that
        /// the calling property's name is supplied; an explicit argument would be returned
        /// unchanged instead.
        /// </summary>
        static string Get([CallerMemberName] string name = null) => name;
    }
}
