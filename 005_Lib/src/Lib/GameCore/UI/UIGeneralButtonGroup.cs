using UnityEngine.UI;

namespace GameCore
{
    public class UIGeneralButtonGroup : AgsBehaviour
    {
        public HorizontalOrVerticalLayoutGroup layoutGroup => null;

        public void ClearOptions() { }
        public void AddGalleryOption() { }
        public void AddGameSettingsOption() { }
        public void AddModOption() { }
        public void AddCreditsOption() { }
        public void AddQuitOption() { }
        public void AddLeaderboardOption() { }
        public void AddSocialOption() { }
        public void AddWishlistOptionIfNotReleaseVersion() { }
        public void Refresh() { }
    }
}
