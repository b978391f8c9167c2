namespace Jaldatra.CydeTro.Utils
{
    public static class PageTemplateUtils
    {
        // Width of the top bar's button: a sixth of the screen, never less than 50.
        public static int CalculateButtonWidth()
        {
            return System.Math.Max(50, App.ScreenWidth / 6);
        }
    }
}
