using System;
using Xamarin.Forms;

namespace Jaldatra.CydeTro.Utils
{
    public static class StaticKeys
    {
        public static readonly Color BUTTON_BACKGROUND_COLOR = Color.FromHex("#0B4F6C");
        public static readonly Color BUTTON_TEXT_COLOR = Color.White;
        public static readonly Color LABEL_TEXT_COLOR = Color.FromHex("#333333");

        // Endereço do serviço web; a definição CYDETRO_SERVICE_URL substitui o valor por omissão.
        public static readonly string SERVICE_URL =
            Environment.GetEnvironmentVariable("CYDETRO_SERVICE_URL") ?? "http://localhost:5080/Service.asmx";
    }
}
