/*
 * Loads the Default profile's Preferences JSON from the user's Chrome data folder. It sets
 * profile.exit_type to "None" and profile.exited_cleanly to true, then overwrites the file. A
 * missing file throws, and a missing profile object fails at the indexer.
 */
using Newtonsoft.Json.Linq;
using System;
using System.IO;

namespace AlreLio
{
    class ChromeUnrestorableSetter
    {
        public static void makeChromeUnrestorable()
        {
            string userProfilePath = Environment.ExpandEnvironmentVariables("%userprofile%");
            JObject chromePreferences = JObject.Parse(File.ReadAllText(Path.Combine(userProfilePath, "AppData\\Local\\Google\\Chrome\\User Data\\Default\\Preferences")));
            chromePreferences["profile"]["exit_type"] = "None";
            chromePreferences["profile"]["exited_cleanly"] = true;
            string notRestorablePreferences = chromePreferences.ToString();
            File.WriteAllText(Path.Combine(userProfilePath, "AppData\\Local\\Google\\Chrome\\User Data\\Default\\Preferences"), notRestorablePreferences);
        }
    }
}
