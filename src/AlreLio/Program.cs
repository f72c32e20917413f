/*
 * Starts AlreLio: AlreLio.exe URL [SCREEN] [--minimized] [--access-files]. The host form empties the
 * controller log, opens the URL in Chrome on monitor SCREEN (zero-based, 0 when left out) once it is
 * shown, and kills Chrome when it closes. The controller device is not here: each key pressed on the
 * host form stands in for a button press.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace AlreLio
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(createHostForm(args));
        }

        internal static Form createHostForm(string[] args)
        {
            string[] positional = args.Where(a => !a.StartsWith("--")).ToArray();
            string url = positional.Length > 0 ? positional[0] : null;
            int screenNumber = positional.Length > 1 ? int.Parse(positional[1]) : 0;
            bool isMinimized = args.Contains("--minimized");
            bool isAccessFiles = args.Contains("--access-files");

            Form form = new Form { Text = "AlreLio", KeyPreview = true };
            ChromeOpener chromeOpener = new ChromeOpener(form);
            FileControllersUpdater.cleanLogger();
            form.Shown += (s, e) => chromeOpener.OpenChrome(screenNumber, url, isMinimized, isAccessFiles);
            form.KeyDown += (s, e) => FileControllersUpdater.addAction("keyboard", "0", e.KeyCode.ToString());
            form.FormClosed += (s, e) => ChromeOpener.closeChromeBrowser();
            return form;
        }
    }
}
