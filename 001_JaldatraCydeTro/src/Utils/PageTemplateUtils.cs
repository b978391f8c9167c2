namespace Jaldatra.CydeTro.Utils
{
    public static class PageTemplateUtils
    {
        // Largura do botão da barra de topo: um sexto do ecrã, nunca menos de 50.
        public static int CalculateButtonWidth()
        {
            return System.Math.Max(50, App.ScreenWidth / 6);
        }
    }
}
