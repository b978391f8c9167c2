/*
 * Holds the colours shared by buttons and labels and the web service address, which is read from
 * the environment once, when the class is first used.
 */
using System;
using Xamarin.Forms;

namespace Jaldatra.CydeTro.Utils
{
    public static class StaticKeys
    {
        public static readonly Color BUTTON_BACKGROUND_COLOR = Color.FromHex("#0B4F6C");
        public static readonly Color BUTTON_TEXT_COLOR = Color.White;
        public static readonly Color LABEL_TEXT_COLOR = Color.FromHex("#333333");

        // Address of the web service; the CYDETRO_SERVICE_URL setting replaces the default.
        public static readonly string SERVICE_URL =
            Environment.GetEnvironmentVariable("CYDETRO_SERVICE_URL") ?? "http://localhost:5080/Service.asmx";
    }
}
