using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Xunit;

namespace PauseIt.Tests
{
    public class MeetingModeTests
    {
        private static Phone StartMeeting()
        {
            var phone = new Phone().Boot();
            AppPreferences.Instance.HelpPopupCount = 3;
            phone.Open("meetingMode");
            Assert.Contains("dialog: Meeting Mode timer\n  Please enter meeting duration.", phone.Run("check changeState"));
            phone.Run("time 0 1", "button OK", "button OK");
            return phone;
        }

        [Fact]
        public void MeetingRunsForThePickedDurationThenSwitchesOff()
        {
            var phone = StartMeeting();
            var screen = phone.Screen;
            Assert.Contains("VPN Pause It: com.whatsapp without internet", screen);
            var stopTime = DateTime.ParseExact(Regex.Match(screen, "meetingStopTime: Meeting mode deactivating at (.*)").Groups[1].Value, "hh:mm:ss tt", CultureInfo.InvariantCulture);
            Assert.InRange((DateTime.Now.AddMinutes(1).TimeOfDay - stopTime.TimeOfDay).Duration().TotalSeconds, 0, 5);
            Assert.Matches("remainingTime: 00:0(1:00|0:59)", screen);
            Assert.Matches("remainingTime: 00:00:5[6-8]", phone.Run("wait 2"));
            screen = phone.Run("wait 60");
            Assert.Contains("changeState: [ ] Meeting mode", screen);
            Assert.DoesNotContain("VPN", screen);
            Assert.DoesNotContain("Time", screen);
        }

        [Fact]
        public void UncheckingDuringTheMeetingStopsItsCountAndVpn()
        {
            var phone = StartMeeting();
            var screen = phone.Run("wait 1", "check changeState");
            Assert.DoesNotContain("VPN", screen);
            Assert.DoesNotContain("Time", screen);
            Assert.DoesNotContain("Time", phone.Run("wait 2"));
        }

        [Fact]
        public void ZeroDurationOrCancelUnchecksWithoutVpn()
        {
            var phone = new Phone().Boot();
            phone.Open("meetingMode");
            var screen = phone.Run("check changeState", "button OK");
            Assert.Contains("toast: Please enter meeting duration first.", screen);
            Assert.Contains("changeState: [ ] Meeting mode", screen);
            screen = phone.Run("check changeState", "button Cancel");
            Assert.Contains("changeState: [ ] Meeting mode", screen);
            Assert.DoesNotContain("VPN", screen);
        }
    }
}
