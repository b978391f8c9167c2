// Part of the plugin stand-ins: the phone's camera, GPS and permission dialogs ask the user on the
// console instead, one line an answer.
using System;

namespace Plugin
{
    static class DevicePrompt
    {
        public static string Ask(string question)
        {
            Console.Write("? " + question + " ");
            string answer = Console.In.ReadLine() ?? "";
            if (Console.IsInputRedirected)
                Console.WriteLine(answer);
            return answer.Trim();
        }
    }
}
