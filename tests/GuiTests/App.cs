using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Sony.SDScanUtility;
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
        public static string Path
        {
            get { return SettingConfig.GetSettingFilePath(); }
        }

        public static void Write(bool popup, bool autoUpdate, string serverName = null)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            File.WriteAllText(Path,
                "<root><version>2</version><data><user><popup>" + (popup ? "true" : "false") + "</popup><autoupdate>" + (autoUpdate ? "true" : "false") + "</autoupdate></user>"
                + "<update>" + (serverName == null ? "" : "<servername>" + serverName + "</servername>") + "<timeout>60000</timeout><retry>3</retry><interval>30000</interval></update></data></root>");
        }
    }

    [CollectionDefinition(App.Name)]
    public class AppCollection : ICollectionFixture<App>
    {
    }

    /// <summary>
    /// The program as README starts it, in this process (its parts are singletons): its entry
    /// point on a UI thread of its own, with no settings file at start.
    /// </summary>
    public class App : IDisposable
    {
        public const string Name = "App";

        private readonly string SavedSettings;
        private readonly Thread UiThread;

        public App()
        {
            SavedSettings = File.Exists(Settings.Path) ? File.ReadAllText(Settings.Path) : null;
            File.Delete(Settings.Path);
            foreach (string device in Directory.GetDirectories(".", "?:").Concat(Directory.GetDirectories(".", "new-?")))
            {
                Directory.Delete(device, true);
            }

            UiThread = new Thread(() => typeof(HideForm).Assembly.EntryPoint.Invoke(null, null));
            UiThread.SetApartmentState(ApartmentState.STA);
            UiThread.Start();
            WaitFor(() => HideFormController.Instance.HideFormInstance != null && BackgroundThreadController.Instance.ServiceRunning);
            SettingsCreatedAtStart = File.Exists(Settings.Path) && SettingUtil.CurrentSetting != null;

            // Mono lists the root "/" as the only drive (and its Environment.SystemDirectory is
            // empty), so the start-up scan keeps "/" as an Unknown drive; the tests' cards are to
            // be the only ones listed, once that scan has ended.
            Device.Scanned('/');
            MediaInformationUtil.Instance.DriveList.Clear();

            UseTestSettings();
        }

        /// <summary>
        /// Whether the start created and loaded the settings file.
        /// </summary>
        public bool SettingsCreatedAtStart { get; private set; }

        /// <summary>
        /// From here on the update checks go to a stand-in (README), not to the address that the
        /// code names, and the automatic check that the start set up is off.
        /// </summary>
        public static void UseTestSettings()
        {
            Settings.Write(popup: false, autoUpdate: false, serverName: "http://127.0.0.1:9/");
            SettingUtil.StartupCheck();
        }

        public static void WaitFor(Func<bool> condition, int seconds = 30, [CallerFilePath] string file = null, [CallerLineNumber] int line = 0)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed.TotalSeconds > seconds)
                {
                    throw new TimeoutException("Waited in vain at " + System.IO.Path.GetFileName(file) + ":" + line);
                }
                Thread.Sleep(100);
            }
        }

        public static void OnUiThread(Action action)
        {
            HideFormController.Instance.HideFormInstance.Invoke(action);
        }

        /// <summary>
        /// Answers the message box that the program shows next, and gives its text.
        /// </summary>
        public static string Answer(string button)
        {
            Form box = null;
            WaitFor(() =>
            {
                OnUiThread(() => box = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.GetType().Name == "MessageBoxForm" && form.Visible));
                return box != null;
            }, 60);
            string text = (string)box.GetType().GetField("msgbox_text", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(box);
            OnUiThread(() => box.Controls.OfType<Button>().Single(b => b.Text.Replace("&", "") == button).PerformClick());
            return text;
        }

        public void Dispose()
        {
            OnUiThread(Application.Exit);
            UiThread.Join(10000);
            if (SavedSettings != null)
            {
                File.WriteAllText(Settings.Path, SavedSettings);
            }
            else
            {
                File.Delete(Settings.Path);
            }
        }
    }
}
