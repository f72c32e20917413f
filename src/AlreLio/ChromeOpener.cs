/*
 * Launches Chrome with a URL, then finds a window whose title contains "Chrome", moves and sizes
 * it to the chosen monitor's working area, brings it to the front and sends F11. OpenChrome relies
 * on openUrlInChrome to start the process. It can then minimize the host form passed to the
 * constructor. closeChromeBrowser kills the chrome processes before it has
 * ChromeUnrestorableSetter rewrite the Preferences file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Threading;

namespace AlreLio
{
    public class ChromeOpener
    {
        const short SWP_NOMOVE = 0X2;
        const short SWP_NOSIZE = 1;
        const short SWP_NOZORDER = 0X4;
        const int SWP_SHOWWINDOW = 0x0040;
        const short SWP_NOOWNERZORDER = 0x200;

        private const int SW_SHOWNORMAL = 1;

        [DllImport("user32.dll")]
        public static extern IntPtr SetWindowPos(IntPtr hWnd, int hWndInsertAfter, int x, int Y, int cx, int cy, int wFlags);

        [DllImport("user32.dll")]
        private static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hwnd, int nCmdShow);

        [DllImport("User32.dll")]
        private static extern int SetForegroundWindow(IntPtr hWnd);

        [DllImport("User32.dll")]
        private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("User32.dll")]
        static extern bool MoveWindow(IntPtr handle, int x, int y, int width, int height, bool redraw);

        [DllImport("user32.dll")]
        static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern bool IsIconic(IntPtr hWnd);

        private Process chromeP;
        /// <summary>
        /// Host form, which OpenChrome minimizes after the F11 keystroke when isMinimized is true.
        /// </summary>
        private Form form;

        /// <summary>
        /// Expanded once here and reused as the base for two of the install paths tried by
        /// openUrlInChrome.
        /// </summary>
        private string userProfilePath;

        public ChromeOpener(Form f)
        {
            this.userProfilePath = Environment.ExpandEnvironmentVariables("%userprofile%");
            this.form = f;
        }

        /// <summary>
        /// screenNumber is a zero-based index into Screen.AllScreens, and an index past the last
        /// monitor throws. Returns the process whose window was placed, or null when no main window
        /// title contains "Chrome".
        /// </summary>
        public Process OpenChrome(int screenNumber, string url, bool isMinimized, bool isAccessFiles)
        {
            chromeP = openUrlInChrome(url, isAccessFiles);
            // Waits for the launched process to reach an idle message loop, then pauses half a
            // second more before searching window titles.
            chromeP.WaitForInputIdle();
            System.Threading.Thread.Sleep(500);

            Process[] processes = Process.GetProcesses();
            foreach (Process p in processes)
            {
                // Takes the first match in enumeration order, which need not be the process
                // started above.
                if (!string.IsNullOrEmpty(p.MainWindowTitle) && p.MainWindowTitle.Contains("Chrome"))
                {
                    ShowWindow(p.MainWindowHandle, SW_SHOWNORMAL);
                    // Only SWP_NOOWNERZORDER is passed, so the call both moves and resizes the
                    // window.
                    // Fills the monitor's working area, which leaves out the taskbar. For example,
                    // a working area at Left 1920, Top 0, 1920 by 1040 puts the window at (1920,
                    // 0) with that size.
                    SetWindowPos(p.MainWindowHandle, 0, Screen.AllScreens[screenNumber].WorkingArea.Left,
                        Screen.AllScreens[screenNumber].WorkingArea.Top, Screen.AllScreens[screenNumber].WorkingArea.Width,
                        Screen.AllScreens[screenNumber].WorkingArea.Height, SWP_NOOWNERZORDER);

                    // 9 is SW_RESTORE, so a minimized window is restored before it is focused.
                    if (IsIconic(p.MainWindowHandle))
                        ShowWindowAsync(p.MainWindowHandle, 9);
                    SetForegroundWindow(p.MainWindowHandle);

                    // SendKeys goes to the foreground window, so F11 must come after
                    // SetForegroundWindow.
                    SendKeys.Send("{F11}");
                    if (isMinimized)
                        form.WindowState = FormWindowState.Minimized;

                    return p;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries four Chrome install paths in order and moves on whenever Process.Start throws. If
        /// the last path also fails, its exception reaches the caller.
        /// </summary>
        private Process openUrlInChrome(String URL, bool isAccessFiles)
        {
            string arguments = "";
            if(isAccessFiles)
                arguments += "--allow-file-access-from-files ";
            // Encoding double quotes as %22 keeps the URL inside its quoted argument. A null URL
            // ends up as an empty quoted argument.
            string safeUrl = URL == null ? URL : URL.Replace("\"", "%22");
            arguments += "--new-window " + '"' + safeUrl + '"';

            try
            {
                return Process.Start(Path.Combine(this.userProfilePath, "AppData\\Local\\Google\\Chrome\\Application\\chrome.exe"), arguments);
            }
            catch
            {
                try
                {
                    return Process.Start("C:\\Program Files\\Google\\Chrome\\Application\\chrome.exe", arguments);
                }
                catch
                {
                    try
                    {
                        return Process.Start(this.userProfilePath + "\\Local Settings\\Application Data\\Google\\Chrome\\Application\\chrome.exe", arguments);
                    }

                    catch
                    {
                        return Process.Start("C:\\Program Files (x86)\\Google\\Chrome\\Application\\chrome.exe", arguments);
                    }
                }
            }
        }

        /// <summary>
        /// Kills every process whose name is exactly "chrome", then edits the Default profile's
        /// Preferences.
        /// </summary>
        public static void closeChromeBrowser()
        {
            Process[] processes = Process.GetProcesses();
            foreach (Process p in processes)
            {
                if (!string.IsNullOrEmpty(p.ProcessName) && p.ProcessName.Equals("chrome"))
                {
                    p.Kill();
                }
            }

            ChromeUnrestorableSetter.makeChromeUnrestorable();
        }
    }
}
