namespace GameCore
{
    public static class AssetPaths
    {
        /// <summary>
        /// Names of the child objects that the UI prefabs hold.
        /// </summary>
        public static class Hierarchy
        {
            public const string armorButton = nameof(armorButton);
            public const string buttonGroup = nameof(buttonGroup);
            public const string checkmark = nameof(checkmark);
            public const string confirmButton = nameof(confirmButton);
            public const string descriptionText = nameof(descriptionText);
            public const string difficultyButton = nameof(difficultyButton);
            public const string iconImage = nameof(iconImage);
            public const string inventoryPanel = nameof(inventoryPanel);
            public const string itemDetail = nameof(itemDetail);
            public const string portraitImage = nameof(portraitImage);
            public const string shortcutText = nameof(shortcutText);
            public const string skillButton = nameof(skillButton);
            public const string text = nameof(text);
            public const string titleText = nameof(titleText);
            public const string weaponButton = nameof(weaponButton);
        }
    }
}
