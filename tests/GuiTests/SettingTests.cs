/*
 * Each test writes or changes the user's settings file and reloads it with StartupCheck. Dispose
 * writes the test settings again and reloads them, so the next test in the collection again has
 * automatic updates off and the local update address.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Sony.SDScanUtility;
using Xunit;

namespace GuiTests
{
    [Collection(App.Name)]
    public class SettingTests : IDisposable
    {
        private readonly App App;

        public SettingTests(App app)
        {
            App = app;
        }

        public void Dispose()
        {
            App.UseTestSettings();
        }

        [Fact]
        public void StartCreatesAndLoadsTheSettingsFile()
        {
            // This value was recorded in App's constructor, before UseTestSettings overwrote the
            // file.
            Assert.True(App.SettingsCreatedAtStart);
        }

        [Fact]
        public void LoadReadsTheUserFile()
        {
            // Both are on by default: off shows that the file was read.
            Settings.Write(popup: false, autoUpdate: false);

            Assert.True(SettingUtil.StartupCheck());
            Assert.False(SettingUtil.CurrentSetting.User.Popup);
            Assert.False(SettingUtil.CurrentSetting.User.AutoUpdateCheck);
        }

        [Fact]
        public void BrokenFileFailsToLoadAndIsRecreatedWhenForced()
        {
            // This file has a version but no data. A plain load fails, while a forced load
            // rewrites the defaults, which have popup true.
            File.WriteAllText(Settings.Path, "<root><version>3</version></root>");

            Assert.False(SettingUtil.StartupCheck());
            Assert.True(SettingUtil.StartupCheck(true));
            Assert.True(SettingUtil.CurrentSetting.User.Popup);
            Assert.Contains("<popup>true</popup>", File.ReadAllText(Settings.Path));
        }

        [Fact]
        public void MainWindowPopupToggleIsSaved()
        {
            Settings.Write(popup: true, autoUpdate: false);
            SettingUtil.StartupCheck();
            MediaInformationUtil.Instance.ShowMainForm();

            App.OnUiThread(() =>
            {
                // The pop-up toggle is taken to be the first entry of the second menu, so
                // reordering the menu breaks this test.
                MenuStrip menu = MainFormController.Instance.MainFormInstance.Controls.OfType<MenuStrip>().Single();
                ((ToolStripMenuItem)((ToolStripMenuItem)menu.Items[1]).DropDownItems[0]).PerformClick();
            });

            // Invoke returns only after the click's handler has run, so the saved file can be
            // checked at once.
            Assert.False(SettingUtil.CurrentSetting.User.Popup);
            Assert.Contains("<popup>false</popup>", File.ReadAllText(Settings.Path));
            MainFormController.Instance.CloseMainForm();
        }
    }
}
