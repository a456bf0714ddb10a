namespace GameCore
{
    public class UISplashScreen : AgsBehaviour
    {
        public void Show() { }
    }
}
