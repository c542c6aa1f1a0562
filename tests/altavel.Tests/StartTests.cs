/*
 * Starts a fresh phone and checks that its first screen is the start page, showing the welcome
 * text, the login button, the contact centre button and the privacy link.
 */
using Xunit;

namespace altavel.Tests
{
    [Collection("phone")]
    public class StartTests
    {
        private readonly PhoneFixture _fixture;

        public StartTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void MainActivity_starts_the_app_on_the_Start_screen()
        {
            var phone = Phone.Start(_fixture);

            Assert.Contains("> StartPage", phone.Screen);
            Assert.Contains("label: Welcome", phone.Screen);
            Assert.Contains("button: Login", phone.Screen);
            Assert.Contains("button: Call the customer connect center", phone.Screen);
            Assert.Contains("tap: Privacy notice", phone.Screen);
        }
    }
}
