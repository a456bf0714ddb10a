/*
 * Defines the MP bar as a UIBar whose isJar returns true.
 */
namespace GameCore {
    public class UIMpBar : UIBar {
        public override bool isJar => true;
    }
}
