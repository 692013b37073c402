using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace PauseIt.Tests
{
    public class RemoteTests
    {
        private const string UpdateDialog = "dialog:\n  Update the application to make it work.\n  buttons: Download";

        [Fact]
        public void ForcedUpdateShowsOnceAndDownloadOpensTheNewAppUrl()
        {
            var phone = new Phone().Boot();
            var screen = phone.Run("db AppVersion 2.0", "db NewAppUrl example.org/app", "db NeedToForceUpdate true");
            Assert.Single(Regex.Matches(screen, "Update the application"));
            Assert.Contains(UpdateDialog, screen);
            Assert.StartsWith("external: Chrome: http://example.org/app", phone.Run("button Download"));
            Assert.StartsWith("home screen", phone.Run("back"));
        }

        [Fact]
        public void ForcedUpdateFollowsTheVersionTheUrlAndTheFlagAtOpen()
        {
            var phone = new Phone().Boot();
            Assert.DoesNotContain("dialog", phone.Run("db AppVersion 1.0", "db NeedToForceUpdate true"));
            phone.Run("db NewAppUrl", "db AdPlatform Other");
            Assert.Equal("Other", FirebaseDBContext.Current.AdPlatform);
            var output = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            phone.Run("db NeedToForceUpdate yes", "db NeedToForceUpdate true");
            Console.SetOut(output);
            Assert.Contains("FormatException", log.ToString());
            Assert.DoesNotContain("dialog", phone.Run("db AppVersion 2.0"));
            Assert.Contains(UpdateDialog, phone.Boot().Screen);
            Assert.StartsWith("external: Chrome: http://play.google.com/store/apps/details?id=com.whatsoff", phone.Run("button Download"));
        }

        [Fact]
        public void PushPostsANotificationThatOpensItsUrl()
        {
            var phone = new Phone().Boot();
            var screen = phone.Run("push Sale|Half price today|example.org/promo", "push Hello|No link here");
            Assert.Contains("notification 1 (pauseit.notification.channel): Sale | Half price today\nnotification 2 (pauseit.notification.channel): Hello | No link here", screen);
            Assert.StartsWith("external: Chrome: http://example.org/promo", phone.Run("notification 1"));
            screen = phone.Run("back", "notification 1");
            Assert.StartsWith("MainPageActivity", screen);
            Assert.DoesNotContain("notification", screen);
            Assert.Contains("notification 1 (pauseit.notification.channel):  | \n", phone.Run("push ||example.org/data"));
            Assert.StartsWith("external: Chrome: http://example.org/data", phone.Run("notification 1"));
        }
    }
}
