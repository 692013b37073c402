using System;
using System.IO;
using Xunit;

namespace PauseIt.Tests
{
    public class PauseItTests
    {
        private static Phone OpenPauseIt(int helpPopupCount = 3, string install = "screen")
        {
            var phone = new Phone().Boot();
            AppPreferences.Instance.HelpPopupCount = helpPopupCount;
            phone.Run(install);
            phone.Open("pauseIt");
            return phone;
        }

        [Fact]
        public void SwitchingOnRoutesOnlyTheChatAppsIntoTheVpnAndListsTheApps()
        {
            var phone = OpenPauseIt(0, "install com.whatsapp.w4b WhatsApp Business");
            Assert.Contains("stateChangeButton: [ ] Activate App", phone.Screen);
            Assert.DoesNotContain("appList", phone.Screen);
            Assert.Contains("\"Pause it\" stops whatsapp when whatsapp is not running", phone.Run("check stateChangeButton"));
            Assert.Contains("dialog: Connection request", phone.Run("button OK"));
            var screen = phone.Run("button OK");
            Assert.Contains("stateChangeButton: [x] Deactivate App", screen);
            Assert.Contains("toast: App activating,\nThis might take a while!", screen);
            Assert.Contains("VPN Pause It: com.whatsapp, com.whatsapp.w4b without internet", screen);
            Assert.Matches(@"appList:\n    \[0\] .*Chrome\n    \[1\] .*Play Store\n    \[2\] .*WhatsApp\n    \[3\] .*WhatsApp Business\n  GoogleBottomAds", screen);
            Assert.Contains("toast: Whatsapp will not have internet but you can still use internet in other apps.", phone.Run("wait 3.5"));
            Assert.Equal(1, AppPreferences.Instance.HelpPopupCount);

            AppPreferences.Instance.HelpPopupCount = 3;
            phone.Run("check stateChangeButton");
            screen = phone.Run("check stateChangeButton");
            Assert.DoesNotContain("dialog", screen);
            Assert.Contains("VPN Pause It", screen);
        }

        [Fact]
        public void TappingARowLaunchesThatApp()
        {
            var phone = OpenPauseIt();
            phone.Run("check stateChangeButton", "button OK");
            Assert.StartsWith("external: WhatsApp", phone.Run("item appList 2"));
            var error = Console.Error;
            var log = new StringWriter();
            Console.SetError(log);
            var screen = phone.Run("back", "uninstall com.whatsapp", "item appList 2");
            Console.SetError(error);
            Assert.StartsWith("PauseItActivity", screen);
            Assert.Equal("", log.ToString());
        }

        [Fact]
        public void SwitchingOffStopsTheVpnAndClearsTheSavedState()
        {
            var phone = OpenPauseIt();
            phone.Run("check stateChangeButton", "button OK");
            Assert.Contains("InternetStateKey", File.ReadAllText(Path.Combine(phone.Dir, "InternetState.json")));
            var screen = phone.Run("check stateChangeButton");
            Assert.Contains("stateChangeButton: [ ] Activate App", screen);
            Assert.Contains("toast: App deactivating,\nThis might take a while!", screen);
            Assert.DoesNotContain("appList", screen);
            Assert.DoesNotContain("VPN", screen);
            Assert.DoesNotContain("InternetStateKey", File.ReadAllText(Path.Combine(phone.Dir, "InternetState.json")));
        }

        [Fact]
        public void CancelOnTheVpnConsentUnchecksTheSwitch()
        {
            var phone = OpenPauseIt();
            var screen = phone.Run("check stateChangeButton", "button Cancel");
            Assert.Contains("stateChangeButton: [ ] Activate App", screen);
            Assert.DoesNotContain("VPN", screen);
        }

        [Fact]
        public void BackWhileOnAsksBeforeDeactivating()
        {
            var phone = OpenPauseIt();
            phone.Run("check stateChangeButton", "button OK");
            Assert.Contains("dialog:\n  Deactivate the Pause It mode?", phone.Run("back"));
            var screen = phone.Run("button No");
            Assert.StartsWith("PauseItActivity", screen);
            Assert.Contains("VPN Pause It", screen);
            screen = phone.Run("back", "button Yes");
            Assert.StartsWith("MainPageActivity", screen);
            Assert.DoesNotContain("VPN", screen);
        }

        [Fact]
        public void WithoutTheChatAppNoVpnIsSetUp()
        {
            var phone = OpenPauseIt();
            var screen = phone.Run("uninstall com.whatsapp", "check stateChangeButton", "button OK");
            Assert.Contains("[x] Deactivate App", screen);
            Assert.DoesNotContain("VPN", screen);
        }
    }
}
