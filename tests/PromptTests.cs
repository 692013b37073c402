using Xunit;

namespace PauseIt.Tests
{
    public class PromptTests
    {
        private static string OpenWith(Phone phone, int openCount, bool rated = false)
        {
            AppPreferences.Instance.AppOpenCount = openCount - 1;
            AppPreferences.Instance.AlreadyRated = rated;
            AppPreferences.Instance.RateUsCloseManually = false;
            Assert.DoesNotContain("dialog", phone.Boot().Screen);
            return phone.Run("wait 5.5");
        }

        [Fact]
        public void SharePromptOnTheThirdOpenSharesOrCloses()
        {
            var phone = new Phone().Boot();
            var screen = OpenWith(phone, 3);
            Assert.Contains("dialog: If you love our app, then share with friends.\n  items: Share Now | Close", screen);
            Assert.StartsWith("external: Share using: text/plain http://play.google.com/store/apps/details?id=com.whatsoff", phone.Run("button Share Now"));
            OpenWith(phone, 25, rated: true);
            screen = phone.Run("button Close");
            Assert.StartsWith("MainPageActivity", screen);
            Assert.DoesNotContain("dialog", screen);
        }

        [Fact]
        public void RatePromptRatesRemindsLaterOrCloses()
        {
            var phone = new Phone().Boot();
            Assert.Contains("dialog: If you love our app, please take a moment to rate it with 5 star.\n  items: Rate us | Remind me later | Close", OpenWith(phone, 6));
            Assert.StartsWith("external: Play Store: market://details?id=com.whatsoff", phone.Run("button Rate us"));
            phone.Run("back");
            Assert.True(AppPreferences.Instance.AlreadyRated);

            OpenWith(phone, 7);
            phone.Run("button Remind me later");
            Assert.Equal(0, AppPreferences.Instance.AppOpenCount);
            Assert.False(AppPreferences.Instance.RateUsCloseManually);

            OpenWith(phone, 8);
            phone.Run("button Close");
            Assert.Equal(0, AppPreferences.Instance.AppOpenCount);
            Assert.True(AppPreferences.Instance.RateUsCloseManually);
            phone.Boot();
            Assert.False(AppPreferences.Instance.RateUsCloseManually);
        }

        [Fact]
        public void OpenCountRatedAndClosedByHandDecideThePrompt()
        {
            var phone = new Phone().Boot();
            Assert.DoesNotContain("dialog", OpenWith(phone, 2));
            var third = OpenWith(phone, 3);
            Assert.Contains("share with friends", third);
            Assert.DoesNotContain("rate it", third);
            var sixth = OpenWith(phone, 6);
            Assert.Contains("rate it", sixth);
            Assert.DoesNotContain("share with friends", sixth);
            var twentySixth = OpenWith(phone, 26);
            Assert.Contains("rate it", twentySixth);
            Assert.DoesNotContain("share with friends", twentySixth);
            Assert.DoesNotContain("dialog", OpenWith(phone, 10, rated: true));
        }
    }
}
