using Xunit;

namespace PauseIt.Tests
{
    public class SendMessageTests
    {
        private static Phone OpenSendMessage(string sim)
        {
            var phone = new Phone().Boot();
            phone.Run("sim " + sim);
            phone.Open("sendMessageButton");
            return phone;
        }

        [Fact]
        public void SendOpensTheChatLinkForTheSimCountry()
        {
            var phone = OpenSendMessage("gb");
            Assert.Contains("countrycode: +44 United Kingdom", phone.Screen);
            phone.Run("type number  7700900123 ", "type message hello there");
            Assert.StartsWith("external: WhatsApp: https://api.whatsapp.com/send?phone=+447700900123&text=hello+there", phone.Run("tap sendButton"));
        }

        [Fact]
        public void ChosenCountryGivesItsDialCode()
        {
            var phone = OpenSendMessage("gb");
            Assert.Contains("countrycode: +93 Afghanistan", phone.Run("item countrycode 0"));
            phone.Run("type number 700123");
            Assert.StartsWith("external: WhatsApp: https://api.whatsapp.com/send?phone=+93700123&text=", phone.Run("tap sendButton"));
        }

        [Fact]
        public void UnknownSimKeepsTheFirstCountryAndNoChatAppSendsNothing()
        {
            var phone = OpenSendMessage("zz");
            Assert.Contains("countrycode: +93 Afghanistan", phone.Screen);
            var screen = phone.Run("uninstall com.whatsapp", "type number 700123", "tap sendButton");
            Assert.StartsWith("SendMessageActivity", screen);
        }
    }
}
