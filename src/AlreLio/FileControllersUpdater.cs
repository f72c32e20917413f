/*
 * Appends one timestamped line per controller button press to jsonControllers.txt in the working
 * directory captured at type initialization; cleanLogger empties that file.
 */
using System;
using System.IO;

namespace AlreLio
{
    class FileControllersUpdater
    {
        private static string path = Directory.GetCurrentDirectory() + "\\jsonControllers.txt";

        public static void addAction(string controllerType, string controllerId, string controllerBtn)
        {
            using (StreamWriter w = File.AppendText(path))
            {
                // Each line has the form timestamp~type~id~button~, with millisecond precision and
                // a trailing tilde.
                w.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") +
                    "~" + controllerType + "~" + controllerId + "~" + controllerBtn + "~");
            }
        }

        public static void cleanLogger()
        {
            File.WriteAllText(path, String.Empty);
        }
    }
}
