namespace GameCore
{
    /// <summary>
    /// Shown over the title the first time it opens, then hidden after a while.
    /// </summary>
    public class UISplashScreen : AgsBehaviour
    {
        public float duration = 2;

        public void Show()
        {
            transform.SetAsLastSibling();
            ShowHideAnimatorExtension.Show(this);
            this.StartWaitForSecondsUnscaled(this.GetShowDuration() + duration, () => this.Hide());
        }
    }
}
