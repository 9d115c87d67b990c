using System.IO;
using Sony.SDScanUtility;
using Sony.SDScanUtility.Config;
using Xunit;

namespace GuiTests
{
    [Collection(App.Name)]
    public class SettingTests
    {
        [Fact]
        public void LoadReadsTheUserFile()
        {
            Settings.Write(popup: false, autoUpdate: true);

            Assert.True(SettingUtil.StartupCheck());
            Assert.False(SettingUtil.CurrentSetting.User.Popup);
            Assert.True(SettingUtil.CurrentSetting.User.AutoUpdateCheck);
        }

        [Fact]
        public void BrokenFileFailsToLoadAndIsRecreatedWhenForced()
        {
            File.WriteAllText(SettingConfig.GetSettingFilePath(), "<root><version>3</version></root>");

            Assert.False(SettingUtil.StartupCheck());
            Assert.True(SettingUtil.StartupCheck(true));
            Assert.True(SettingUtil.CurrentSetting.User.Popup);
            Assert.Contains("<popup>true</popup>", File.ReadAllText(SettingConfig.GetSettingFilePath()));
        }
    }
}
