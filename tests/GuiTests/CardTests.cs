/*
 * Each test in the App collection plays a user: it builds a reader's raw data in a folder, moves
 * it to a drive name, waits for the program's scan, reads the entry the program keeps for that
 * letter, and removes the card again before asserting. The program's status and model for the
 * entry come from that data alone. Removing before the asserts matters: the App fixture clears
 * drive folders only once, when the collection starts, so a card left behind by a failed test
 * would stay listed for every later test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Sony.SDScanUtility;
using Xunit;

namespace GuiTests
{
    /// <summary>
    /// Cards inserted as a user would: the device folder appears, the program hears of it, scans it
    /// through the service and lists it.
    /// </summary>
    [Collection(App.Name)]
    public class CardTests
    {
        public CardTests(App app)
        {
            // xUnit builds a new instance for each test, so every test starts with pop-ups off and
            // inserting a card does not open the main window; PopupDiagnoseCancelAndRemoval turns
            // them on for itself.
            SettingUtil.CurrentSetting.User.Popup = false;
        }

        /// <summary>
        /// Each row's life values and spare rate go into sector 2 with the default signature code
        /// and a Generic SD Reader inquiry; the expected status and model are what the program must
        /// derive from them.
        /// </summary>
        [Theory]
        [InlineData(10UL, 106496000UL, 5U, LifeSpanStatus.Normal, "SF-G32")]
        [InlineData(1000UL, 1000UL, 5U, LifeSpanStatus.Warning, "Unknown")]
        [InlineData(10UL, 425984000UL, 100U, LifeSpanStatus.Bad, "SF-G128")]
        public void SdCardStatusComesFromItsSignature(ulong lifeInformation1, ulong lifeInformation2, uint spareBlockRate, LifeSpanStatus status, string model)
        {
            // The move into G: is seen by the polling device broadcast, whose arrival message
            // starts the program's scan.
            Device.InsertSd('G', lifeInformation1, lifeInformation2, spareBlockRate);

            // Value throws if no entry was made, which fails the test.
            MediaInformationResource resource = Device.Scanned('G').Value;
            Device.RemoveAndWait('G');

            Assert.Equal(status, resource.LifeStatus);
            Assert.Equal(model, resource.ModelName);
        }

        [Fact]
        public void CardWithoutTheSignatureIsUnknown()
        {
            // The sectors hold the same values as the first Normal row but a different signature
            // code, so only the code makes the status Unknown.
            Device.Insert('H', ("inquiry", Device.Inquiry("Generic", "SD Reader")), ("sectors", Device.SdSectors(10, 106496000, 5, "SDZ FOR SONY V02")));

            MediaInformationResource resource = Device.Scanned('H').Value;
            Device.RemoveAndWait('H');

            Assert.Equal(LifeSpanStatus.Unknown, resource.LifeStatus);
        }

        /// <summary>
        /// The first row is Normal; each later row changes one field: 100 percent used, spare 5
        /// under threshold 10, spare 0, or another vendor.
        /// </summary>
        [Theory]
        [InlineData(90, 10, 3, 0x104D, LifeSpanStatus.Normal)]
        [InlineData(90, 10, 100, 0x104D, LifeSpanStatus.Warning)]
        [InlineData(5, 10, 3, 0x104D, LifeSpanStatus.Warning)]
        [InlineData(0, 10, 3, 0x104D, LifeSpanStatus.Bad)]
        [InlineData(90, 10, 3, 0x1234, LifeSpanStatus.Unknown)]
        public void NvmeCardStatusComesFromSmartAndVendor(byte availableSpare, byte threshold, byte percentageUsed, ushort vendor, LifeSpanStatus status)
        {
            // The vendor goes in little-endian at bytes 2 and 3: 0x104D gives identify[2] = 0x4D
            // and identify[3] = 0x10. The model text goes at 0x18.
            byte[] identify = new byte[4096];
            identify[2] = (byte)vendor;
            identify[3] = (byte)(vendor >> 8);
            System.Text.Encoding.ASCII.GetBytes("CEB-G128").CopyTo(identify, 0x18);
            // The SMART page carries available spare at byte 3, its threshold at 4 and percentage
            // used at 5.
            byte[] smart = new byte[512];
            smart[3] = availableSpare;
            smart[4] = threshold;
            smart[5] = percentageUsed;
            Device.Insert('J', ("inquiry", Device.Inquiry("Sony", "MRW-G2")), ("identify", identify), ("smart", smart));

            MediaInformationResource resource = Device.Scanned('J').Value;
            Device.RemoveAndWait('J');

            Assert.Equal(status, resource.LifeStatus);
            // The model is read from identify even when the vendor makes the status Unknown.
            Assert.Equal("CEB-G128", resource.ModelName);
        }

        [Fact]
        public void ReaderWithoutCardIsNotListed()
        {
            // A reader whose folder has no card data gets no entry, so Scanned's first wait passes
            // only because a scan ran.
            Device.Insert('K', ("inquiry", Device.Inquiry("Generic", "SD Reader")));

            MediaInformationResource? resource = Device.Scanned('K');
            Device.RemoveAndWait('K');

            Assert.Null(resource);
        }

        [Fact]
        public void ServiceErrorIsUnknown()
        {
            // A device that answers no inquiry: the service reports a sense-key error each time.
            Device.Insert('L', ("sectors", Device.SdSectors(10, 106496000, 5)));

            MediaInformationResource resource = Device.Scanned('L').Value;
            Device.RemoveAndWait('L');

            Assert.Equal(LifeSpanStatus.Unknown, resource.LifeStatus);
        }

        [Fact]
        public void ScanOfNoDriveEndsAtOnce()
        {
            // With no drive to scan, the background flag must already be clear when the call
            // returns.
            MediaInformationUtil.Instance.RunWithoutProgress(new List<string>(), false);

            Assert.False(MediaInformationUtil.Instance.BackgroundRunning);
        }

        [Fact]
        public void MainWindowOpenedFromTheTrayWhileABackgroundThreadOpensIt()
        {
            // The tray's Open runs on the UI thread after the background thread has begun to open
            // the window.
            IAsyncResult tray = HideFormController.Instance.HideFormInstance.BeginInvoke(new MethodInvoker(() =>
            {
                Thread.Sleep(500);
                MediaInformationUtil.Instance.ShowMainForm();
            }));
            Task background = Task.Run(() => MainFormController.Instance.ShowMainForm());

            Assert.True(background.Wait(10000));
            App.WaitFor(() => tray.IsCompleted);
            Assert.Equal(MainFormController.ShowStatus.Shown, MainFormController.Instance.GetStatus());
            // The window is closed so that later tests start with none shown.
            MainFormController.Instance.CloseMainForm();
        }

        private static string TrayText()
        {
            // The tray icon is a private field of HideForm, read by reflection; its Text lists the
            // cards.
            NotifyIcon icon = (NotifyIcon)typeof(HideForm).GetField("TaskTrayIcon", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(HideFormController.Instance.HideFormInstance);
            return icon.Text;
        }

        private static void ClickDiagnose(char letter)
        {
            App.OnUiThread(() =>
            {
                // The card's panel is the FoldingPanel inside the main form's ListPanel whose
                // label reads "E:".
                FoldingPanel panel = MainFormController.Instance.MainFormInstance.Controls.OfType<ListPanel>().Single()
                    .Controls.OfType<FoldingPanel>().Single(p => p.Controls.OfType<Label>().Any(label => label.Text == letter + ":"));
                Button button = panel.Controls.OfType<Button>().Single();
                // The click is posted rather than run inside OnUiThread's Invoke. If its handler
                // shows the progress dialog modally, Invoke would otherwise wait until the dialog
                // closed, and the test could not reach the dialog.
                panel.BeginInvoke(new MethodInvoker(button.PerformClick));
            });
        }

        [Fact]
        public void PopupDiagnoseCancelAndRemoval()
        {
            SettingUtil.CurrentSetting.User.Popup = true;
            Device.InsertSd('E', 10, 212992000, 5);

            Assert.Equal(LifeSpanStatus.Normal, Device.Scanned('E').Value.LifeStatus);
            App.WaitFor(() => MainFormController.Instance.GetStatus() == MainFormController.ShowStatus.Shown);
            // The tray text shows the letter with the model the scan found.
            Assert.Contains("E: SF-G64", TrayText());

            // The diagnose button scans again, under the progress dialog.
            File.WriteAllBytes("E:/sectors", Device.SdSectors(212992000, 212992000, 5));
            // Both life values equal, as in the theory's Warning row, so the rescan must turn the
            // entry to Warning.
            ClickDiagnose('E');
            App.WaitFor(() => MediaInformationUtil.Instance.DriveList['E'].LifeStatus == LifeSpanStatus.Warning);
            // The dialog must be gone before the next click opens another.
            App.WaitFor(() => !Application.OpenForms.OfType<ProgresForm>().Any());

            // A slow scan (no inquiry answer, so the check retries) cancelled from its dialog.
            File.Delete("E:/inquiry");
            ClickDiagnose('E');
            App.WaitFor(() => Application.OpenForms.OfType<ProgresForm>().Any(form => form.Visible));
            // The progress dialog's only button cancels the scan.
            App.OnUiThread(() => Application.OpenForms.OfType<ProgresForm>().Single().Controls.OfType<Button>().Single().PerformClick());
            App.WaitFor(() => MediaInformationUtil.Instance.DriveList['E'].LifeStatus == LifeSpanStatus.Cancel);
            App.WaitFor(() => !Application.OpenForms.OfType<ProgresForm>().Any());

            // Removing the last card drops it and closes the main window.
            Device.RemoveAndWait('E');
            // None is the state the main window reaches once the last listed card is removed.
            App.WaitFor(() => MainFormController.Instance.GetStatus() == MainFormController.ShowStatus.None);
        }
    }
}
