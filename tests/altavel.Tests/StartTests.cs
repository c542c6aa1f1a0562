using System.Globalization;
using System.IO;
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

        [Fact]
        public void A_second_start_uses_the_culture_the_first_one_saved()
        {
            var phone = Phone.Start(_fixture);
            var preferences = Path.Combine(phone.DataDirectory, "preferences.json");
            Assert.Contains("\"APP_CULTURE_INFO\": \"\\\"en-US\\\"\"", File.ReadAllText(preferences));

            Xamarin.Essentials.Preferences.Set("APP_CULTURE_INFO", "\"pl-PL\"");
            phone.Restart();

            string culture = null;
            _fixture.Loop.Send(() => culture = CultureInfo.CurrentUICulture.Name);
            Assert.Equal("pl-PL", culture);
        }
    }
}
