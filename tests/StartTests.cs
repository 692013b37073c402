using System;
using System.IO;
using System.Text.RegularExpressions;
using PauseIt.GoogleAds;
using Xunit;

namespace PauseIt.Tests
{
    public class StartTests
    {
        [Fact]
        public void BootShowsTheMainPageCountsTheOpenAndRefreshesTheTokenOnce()
        {
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                var phone = new Phone().Boot();
                Assert.Matches("^MainPageActivity\n  toolbar\n  pauseIt: Pause It\n  meetingMode: Meeting Mode\n  sendMessageButton: Send Message\n  viewStatusButton: View Status\n", phone.Screen);
                Assert.Equal(1, AppPreferences.Instance.AppOpenCount);
                phone.Boot();
                Assert.Equal(2, AppPreferences.Instance.AppOpenCount);
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Single(Regex.Matches(output.ToString(), "Token refreshed"));
        }

        [Fact]
        public void FeatureButtonsOpenTheirScreensAfterTheInterstitial()
        {
            var phone = new Phone().Boot();
            foreach (var (button, screen) in new[] { ("pauseIt", "PauseItActivity"), ("meetingMode", "MeetingModeActivity"), ("sendMessageButton", "SendMessageActivity"), ("viewStatusButton", "StatusGallaryActivity") })
            {
                Assert.Contains("progressbar", phone.Run("tap " + button));
                Assert.Contains(button + ": ", phone.Run("tap " + button));
                Assert.Contains("(disabled)", phone.Screen);
                Assert.StartsWith("external: Ad", phone.Run("wait 3"));
                Assert.StartsWith(screen, phone.Run("back"));
                Assert.Contains("Ads: ad", phone.Screen);
                if (phone.Screen.Contains("dialog:"))
                {
                    phone.Run("button Deny");
                }
                var main = phone.Run("back");
                Assert.StartsWith("MainPageActivity", main);
                Assert.DoesNotContain("(disabled)", main);
                Assert.DoesNotContain("progressbar", main);
            }
        }

        [Fact]
        public void OptionsMenuOpensHelpPolicyAndShare()
        {
            var phone = new Phone().Boot();
            Assert.StartsWith("menu: help_button Help | policy_button Privacy policy | share_button Share", phone.Run("menu"));
            var help = phone.Run("menu help_button");
            Assert.StartsWith("HelpActivity", help);
            Assert.Contains("Step1: Remove whatsapp from background running applications.", help);
            Assert.Contains("\n\nStep2: Activate “Pause it”.\n", help);
            Assert.DoesNotContain("<", help);
            phone.Run("back");
            Assert.StartsWith("external: Chrome: http://policy-site.example/privacy-policy", phone.Run("menu policy_button"));
            phone.Run("back");
            Assert.StartsWith("external: Share using: text/plain http://play.google.com/store/apps/details?id=com.whatsoff", phone.Run("menu share_button"));
        }

        [Fact]
        public void ProAppLinkOpensTheStoreOrTheWebWithoutIt()
        {
            var phone = new Phone().Boot();
            Assert.StartsWith("external: Play Store: market://details?id=com.brisalix.pro", phone.Run("tap imageView"));
            phone.Run("back", "uninstall com.android.vending");
            Assert.StartsWith("external: Chrome: http://play.google.com/store/apps/details?id=com.brisalix.pro", phone.Run("tap imageView"));
        }

        [Fact]
        public void BackOnTheMainPageAsksBeforeClosing()
        {
            var phone = new Phone().Boot();
            Assert.Contains("dialog:\n  Are you sure want to close application?\n  buttons: Yes | No", phone.Run("back"));
            Assert.DoesNotContain("dialog", phone.Run("button No"));
            Assert.False(phone.Device.Ended);
            phone.Run("back", "button Yes");
            Assert.True(phone.Device.Ended);
        }

        [Fact]
        public void BannerShowsWhenLoadedAndAFailedBottomBannerLoadsTheTopOne()
        {
            var phone = new Phone().Boot();
            Assert.Contains("googleBottomAds: ad", phone.Screen);
            Assert.DoesNotContain("googleTopAds", phone.Screen);
            new DashboardGoogleBottomBanner((MainPageActivity)phone.Device.Activity).OnAdFailedToLoad(3);
            Assert.Contains("googleTopAds: ad", phone.Run("screen"));
        }

        [Fact]
        public void LaunchUrlOpensInTheBrowserOverTheMainPage()
        {
            var phone = new Phone().Boot("Url=example.org/news");
            Assert.StartsWith("external: Chrome: http://example.org/news", phone.Screen);
            Assert.StartsWith("MainPageActivity", phone.Run("back"));
            Assert.Equal("https://example.org/news", SplashActivity.GetUrl("https://example.org/news"));
        }
    }
}
