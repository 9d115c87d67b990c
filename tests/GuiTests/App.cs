using System.IO;
using Sony.SDScanUtility.Config;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GuiTests
{
    /// <summary>
    /// The user's settings file, which the program reads at start.
    /// </summary>
    public static class Settings
    {
        public static void Write(bool popup, bool autoUpdate, string serverName = null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(SettingConfig.GetSettingFilePath()));
            File.WriteAllText(SettingConfig.GetSettingFilePath(),
                "<root><version>2</version><data><user><popup>" + (popup ? "true" : "false") + "</popup><autoupdate>" + (autoUpdate ? "true" : "false") + "</autoupdate></user>"
                + "<update>" + (serverName == null ? "" : "<servername>" + serverName + "</servername>") + "<timeout>60000</timeout><retry>3</retry><interval>30000</interval></update></data></root>");
        }
    }

    /// <summary>
    /// One program per test process: its parts are singletons.
    /// </summary>
    [CollectionDefinition(App.Name)]
    public class App : ICollectionFixture<App>
    {
        public const string Name = "App";
    }
}
