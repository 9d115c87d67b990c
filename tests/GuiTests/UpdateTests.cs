/*
 * Drives the app's update check against a local UpdateServer whose description is edited to move
 * the offered version up or down. The manual-check test answers the app's dialogs in order and
 * reads back their text, while the automatic-check test watches for a result form. The parser
 * cases skip the app entirely: they break one attribute of the description and expect a matching
 * step and reason. Each test changes SettingUtil.CurrentSetting, and Dispose resets it afterwards.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Sony.SDScanUtility;
using Xunit;
using MainResource = Sony.SDScanUtility.MultilingualResource.MultilingualResource;

namespace GuiTests
{
    /// <summary>
    /// Joining the App collection shares its fixture, and xUnit runs tests in one collection one at
    /// a time, which matters because every test drives the same running app.
    /// </summary>
    [Collection(App.Name)]
    public class UpdateTests : IDisposable
    {
        public UpdateTests(App app)
        {
        }

        public void Dispose()
        {
            // This resets the settings after every test, so the server address, interval and
            // auto-check flag set here do not leak into the next test.
            App.UseTestSettings();
        }

        private static void UseServer(UpdateServer server, int interval = 30000)
        {
            SettingUtil.CurrentSetting.Update.ServerName = server.ServerName;
            // The 30000 default is much longer than the 500 the automatic test passes, so a manual
            // test's server is not also polled by a timed check.
            SettingUtil.CurrentSetting.Update.Interval = interval;
        }

        [Fact]
        public void SettingsServerNameAndFileNameMakeTheAddress()
        {
            // The address is built as the server name followed by the fixed file name, as the
            // first assertion shows.
            Settings.Write(popup: false, autoUpdate: false, serverName: "http://127.0.0.1:8765/updates/");
            Assert.True(SettingUtil.StartupCheck());
            Assert.Equal("http://127.0.0.1:8765/updates/SDScanUtility_updinfo_win.xml", SettingUtil.CurrentSetting.Update.URI);

            // Without the element, the address is the one the code names.
            Settings.Write(popup: false, autoUpdate: false);
            Assert.True(SettingUtil.StartupCheck());
            Assert.EndsWith("/sdscanutility/SDScanUtility_updinfo_win.xml", SettingUtil.CurrentSetting.Update.URI);
        }

        [Theory]
        [InlineData("1.1.0", true)]
        [InlineData("1.0.0", false)]
        [InlineData("0.9.9", false)]
        public void AutomaticCheckOpensTheResultForANewerVersionOnly(string version, bool opens)
        {
            // Only the 1.1.0 row is expected to open the result form; the rows with the same
            // version or a lower one are expected to stay silent.
            using (UpdateServer server = new UpdateServer(description => description.Replace("Value=\"1.1.0\"", "Value=\"" + version + "\"")))
            {
                UseServer(server, interval: 500);
                SettingUtil.CurrentSetting.User.AutoUpdateCheck = true;
                UpdateController.Instance.AutoUpdateStart(HideFormController.Instance.HideFormInstance);

                // Seeing the first GET shows a check has run, and the two-second sleep then gives
                // the result form time to open.
                App.WaitFor(() => server.Requests > 0);
                Thread.Sleep(2000);
                AutoUpdateCheckResultForm result = null;
                // OpenForms is read on the UI thread; SingleOrDefault throws if more than one
                // result form is open.
                App.OnUiThread(() => result = Application.OpenForms.OfType<AutoUpdateCheckResultForm>().SingleOrDefault());
                Assert.Equal(opens, result != null);
                if (opens)
                {
                    // Closing the form on the UI thread keeps it out of the next test's search of
                    // the open forms.
                    Assert.Contains(result.Controls.OfType<Label>(), label => label.Text == "https://127.0.0.1/sdscanutility/download/");
                    App.OnUiThread(result.Close);
                }
            }
        }

        /// <summary>
        /// Starts a manual check as the Update menu does; it ends once its progress dialog has
        /// closed, and the next one may start only then, as a user's would.
        /// </summary>
        private static IAsyncResult StartManualCheck()
        {
            // BeginInvoke queues the check on the hidden form's UI thread and returns without
            // waiting; IsCompleted turns true only when ManualUpdateStart returns.
            return HideFormController.Instance.HideFormInstance.BeginInvoke(new MethodInvoker(() => UpdateController.Instance.ManualUpdateStart(HideFormController.Instance.HideFormInstance)));
        }

        [Fact]
        public void ManualCheckFindsNewVersionNotFoundAndError()
        {
            IAsyncResult check;
            using (UpdateServer server = new UpdateServer())
            {
                UseServer(server);
                check = StartManualCheck();
                // App.Answer clicks the named button and returns the dialog's text: first a prompt
                // before the check, then the notice that a newer version was found.
                Assert.StartsWith(MainResource.ManualUpdate_PriorMessage1, App.Answer("Yes"));
                Assert.StartsWith(MainResource.ManualUpdate_Found, App.Answer("Yes"));
                App.WaitFor(() => check.IsCompleted);
            }

            // With 1.0.0 offered, the check ends in the not-found message instead of the found
            // one.
            using (UpdateServer server = new UpdateServer(description => description.Replace("Value=\"1.1.0\"", "Value=\"1.0.0\"")))
            {
                UseServer(server);
                check = StartManualCheck();
                App.Answer("Yes");
                Assert.Equal(MainResource.ManualUpdate_NotFound, App.Answer("OK"));
                App.WaitFor(() => check.IsCompleted);
            }

            // The stand-in down: the error message, with the download status in its code.
            check = StartManualCheck();
            // By this point both servers are disposed, so the download fails.
            App.Answer("Yes");
            string error = App.Answer("OK");
            Assert.StartsWith(MainResource.ErrMsgForManualUpdateCheck1, error);
            // The code ends with two groups of eight upper-case hex digits joined by a dash.
            Assert.Matches("[0-9A-F]{8}-[0-9A-F]{8}$", error);
            App.WaitFor(() => check.IsCompleted);
        }

        [Theory]
        [InlineData("Version=\"1.0\"", "Version=\"1\"", UpdateInformationXMLException.ErrorStep.Version, UpdateInformationXMLException.BreakReason.Length)]
        [InlineData("Value=\"1.1.0\"", "Value=\"1.x.0\"", UpdateInformationXMLException.ErrorStep.AppInfo_Ver_Value, UpdateInformationXMLException.BreakReason.Format)]
        [InlineData("URI=\"https://", "URI=\"http://", UpdateInformationXMLException.ErrorStep.Distributions_Distribution_URI, UpdateInformationXMLException.BreakReason.Value)]
        public void BrokenDescriptionIsRejectedWithItsStepAndReason(string part, string broken, UpdateInformationXMLException.ErrorStep step, UpdateInformationXMLException.BreakReason reason)
        {
            string description = System.IO.File.ReadAllText(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UpdateServer", UpdateServer.FileName));

            // Each row breaks exactly one attribute, for example the version 1.0 cut to 1, which
            // is expected to fail at the Version step with the Length reason.
            UpdateInformationXMLException error = Assert.Throws<UpdateInformationXMLException>(() => UpdateInformationXMLUtilirty.GetFromString(description.Replace(part, broken)));

            Assert.Equal(step, error.Step);
            Assert.Equal(reason, error.Reason);
        }
    }
}
