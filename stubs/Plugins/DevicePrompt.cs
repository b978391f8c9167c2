// Part of the plugin stand-ins: the phone's camera, gallery, GPS and permission dialogs ask the
// user on the console instead, one line an answer. The host's gallery asks through it too.
using System;
using System.IO;

namespace Plugin
{
    public static class DevicePrompt
    {
        public static string Ask(string question)
        {
            Console.Write("? " + question + " ");
            string answer = Console.In.ReadLine() ?? "";
            if (Console.IsInputRedirected)
                Console.WriteLine(answer);
            return answer.Trim();
        }

        /// <summary>The file of a picture, or null when the user cancels with an empty answer.</summary>
        public static string AskPicture(string source)
        {
            while (true)
            {
                string path = Ask(source + ": file of the picture (empty: cancel)?");
                if (path == "" || File.Exists(path))
                    return path == "" ? null : path;
                Console.WriteLine("no such file: " + path);
            }
        }
    }
}
