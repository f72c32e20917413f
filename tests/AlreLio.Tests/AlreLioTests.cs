/*
 * Tests the host form and its helpers against a stub Chrome profile. Each test points userprofile
 * at the stub folder, drives the form by calling its protected event methods, then checks the
 * controller log, the arguments the stub Chrome records, or the Preferences file. Chrome launches
 * are awaited by polling for a process named chrome.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Xunit;

namespace AlreLio.Tests
{
    // One class, so the tests run one at a time: they share the variable userprofile, the log file
    // and the chrome processes.
    public class AlreLioTests
    {
        /// <summary>
        /// Goes five folders up from the test output directory to the stubs folder, and stands in
        /// for the user profile, so Chrome is looked up under its AppData tree.
        /// </summary>
        static readonly string stubProfile = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/chrome"));
        static readonly string stubFolder = Path.Combine(stubProfile, "AppData/Local/Google/Chrome/Application");
        static readonly string preferencesPath = Path.Combine(stubProfile, "AppData/Local/Google/Chrome/User Data/Default/Preferences");
        static readonly string logPath = Path.Combine(Directory.GetCurrentDirectory(), "jsonControllers.txt");
        /// <summary>
        /// A timestamp with milliseconds, then a tilde; every later field, the last included, also
        /// ends with a tilde.
        /// </summary>
        const string linePattern = @"^\d{4}-\d{2}-\d{2} \d{2}:\d{2}:\d{2}\.\d{3}~";

        public AlreLioTests()
        {
            // xUnit builds a new instance per test, so this resets userprofile even after the test
            // that points it at an empty folder.
            Environment.SetEnvironmentVariable("userprofile", stubProfile);
        }

        static void raise(Form form, string method, EventArgs e)
        {
            // Calling the protected On methods fires the handlers attached in createHostForm
            // without showing the form or running a message loop; a misspelt name makes GetMethod
            // return null and Invoke fail.
            typeof(Form).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { e });
        }

        static bool chromeRuns()
        {
            // Matches any chrome process on the machine, not just one started by these tests.
            return Process.GetProcesses().Any(p => p.ProcessName == "chrome");
        }

        static void waitUntil(Func<bool> condition)
        {
            // Polls at most 100 times, 50 ms apart, so about 5 seconds, and returns quietly even
            // if the condition never held; callers assert afterwards.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
        }

        [Fact]
        public void ControllerLogHoldsOneLinePerPressInOrderUntilCleaned()
        {
            // The log file outlives each test, so it is emptied first.
            FileControllersUpdater.cleanLogger();
            FileControllersUpdater.addAction("xbox", "1", "A");
            FileControllersUpdater.addAction("xbox", "2", "B");

            string[] lines = File.ReadAllLines(logPath);
            Assert.Equal(2, lines.Length);
            Assert.Matches(linePattern + "xbox~1~A~$", lines[0]);
            Assert.Matches(linePattern + "xbox~2~B~$", lines[1]);

            FileControllersUpdater.cleanLogger();
            // Cleaning leaves an empty file in place; ReadAllText would throw if it were gone.
            Assert.Equal("", File.ReadAllText(logPath));
        }

        [Fact]
        public void KeyPressOnHostFormAddsLogLine()
        {
            // With no arguments the URL is null and the screen is 0; createHostForm also empties
            // the log, which is why Single holds.
            Form form = Program.createHostForm(new string[0]);
            raise(form, "OnKeyDown", new KeyEventArgs(Keys.A));

            Assert.Matches(linePattern + "keyboard~0~A~$", File.ReadAllLines(logPath).Single());
        }

        [Theory]
        [InlineData("--access-files", "--allow-file-access-from-files")]
        [InlineData("--minimized", null)]
        public void ShowingHostFormOpensUrlInChrome(string flag, string accessArgument)
        {
            string argumentsPath = Path.Combine(stubFolder, "chrome-arguments.txt");
            // Removes the arguments the stub wrote in an earlier run, so stale output cannot pass
            // this case.
            File.Delete(argumentsPath);
            Form form = Program.createHostForm(new[] { "https://example.org/?q=\"robot\"", flag });
            raise(form, "OnShown", EventArgs.Empty);
            waitUntil(chromeRuns);
            ChromeOpener.closeChromeBrowser();

            // The quotes in the URL are expected as %22; a null slot means --minimized adds no
            // Chrome argument and is filtered out.
            string[] expected = { accessArgument, "--new-window", "https://example.org/?q=%22robot%22" };
            Assert.Equal(expected.Where(a => a != null), File.ReadAllLines(argumentsPath));
        }

        [Fact]
        public void OpeningWithoutChromeRaisesLastPathsError()
        {
            // A fresh random folder holds no Chrome, so the launch has nothing to start.
            string emptyProfile = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(emptyProfile);
            Environment.SetEnvironmentVariable("userprofile", emptyProfile);
            ChromeOpener chromeOpener = new ChromeOpener(new Form());

            Assert.Throws<Win32Exception>(() => chromeOpener.OpenChrome(0, "https://example.org/", false, false));
        }

        [Fact]
        public void ClosingHostFormKillsChromeAndMarksCleanExit()
        {
            Form form = Program.createHostForm(new[] { "https://example.org/" });
            raise(form, "OnShown", EventArgs.Empty);
            waitUntil(chromeRuns);
            Assert.True(chromeRuns());
            // Written while Chrome runs, marking a crash, so the later checks show what closing
            // changed.
            File.WriteAllText(preferencesPath, "{\"profile\":{\"exit_type\":\"Crashed\",\"exited_cleanly\":false,\"name\":\"Robot\"},\"homepage\":\"about:blank\"}");

            raise(form, "OnFormClosed", new FormClosedEventArgs(CloseReason.UserClosing));
            waitUntil(() => !chromeRuns());

            Assert.False(chromeRuns());
            JObject preferences = JObject.Parse(File.ReadAllText(preferencesPath));
            // Closing must set the exit fields to a clean exit and keep the other keys as they
            // were.
            Assert.Equal("None", (string)preferences["profile"]["exit_type"]);
            Assert.True((bool)preferences["profile"]["exited_cleanly"]);
            Assert.Equal("Robot", (string)preferences["profile"]["name"]);
            Assert.Equal("about:blank", (string)preferences["homepage"]);
        }
    }
}
