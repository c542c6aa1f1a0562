/*
 * Checks signing in, the terms page, the start screen's links, app info and signing out on a
 * Phone. Each test starts a fresh phone from the shared fixture, acts through taps and answers,
 * and checks the printed screen, the device output, the server log or the stored preferences file.
 * Restarts, some of them offline, show what a saved session does without signing in again.
 */
using System.IO;
using Xunit;

namespace altavel.Tests
{
    /// <summary>
    /// Sign in, terms, contact centre, app info, sign out.
    /// </summary>
    [Collection("phone")]
    public class SignInTests
    {
        private readonly PhoneFixture _fixture;

        public SignInTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void External_user_signs_in_through_the_terms_and_a_restart_keeps_the_session()
        {
            // Login prompts for a user name, and the external user is then sent to the terms page.
            var phone = Phone.Start(_fixture);
            phone.Tap("button: Login");
            phone.Answer(Phone.ExternalUser);
            Assert.Contains("> PrivacyPage", phone.Screen);

            // The switch enables Accept, which starts disabled.
            phone.Tap("switch:");
            phone.Tap("button: Accept");
            Assert.Contains("> MenuPage", phone.Screen);
            // External users see the pending registrations tile but not the special tools one.
            Assert.Contains("Pending registrations", phone.Screen);
            Assert.DoesNotContain("Special tools", phone.Screen);

            // The session survives a restart, so the menu appears instead of the start page.
            phone.Restart();
            Assert.Contains("> MenuPage", phone.Screen);
        }

        [Fact]
        public void Internal_user_gets_the_internal_tiles()
        {
            var phone = Phone.Start(_fixture);
            phone.SignIn(Phone.InternalUser);

            Assert.Contains("Special tools", phone.Screen);
            Assert.DoesNotContain("Pending registrations", phone.Screen);
        }

        [Fact]
        public void Offline_a_saved_session_opens_the_menu_and_signing_in_is_refused()
        {
            var phone = Phone.Start(_fixture);
            phone.SignIn(Phone.ExternalUser);
            // A saved session still opens the menu after an offline restart.
            phone.Restart(offline: true);
            Assert.Contains("> MenuPage", phone.Screen);

            // A fresh phone has no session, so offline the login is refused with an alert.
            var fresh = Phone.Start(_fixture, offline: true);
            fresh.Tap("button: Login");
            Assert.Contains("dialog: alert 'Connection problem': No internet connection", fresh.Screen);
        }

        [Fact]
        public void A_user_the_portal_does_not_know_gets_no_session()
        {
            var phone = Phone.Start(_fixture);
            phone.Tap("button: Login");
            // An unknown user name gets a server alert and stays on the start page.
            phone.Answer("nobody@nowhere.example");

            Assert.Contains("alert 'Server connection problem'", phone.Screen);
            Assert.Contains("> StartPage", phone.Screen);
            // The preferences file must hold no USER_INFO object, so no session was saved.
            Assert.DoesNotContain("USER_INFO\": \"{", File.ReadAllText(Path.Combine(phone.DataDirectory, "preferences.json")));
        }

        [Fact]
        public void The_terms_need_the_switch_and_their_document_downloads_and_opens()
        {
            var phone = Phone.Start(_fixture);
            phone.Tap("button: Login");
            phone.Answer(Phone.ExternalUser);
            Assert.Contains("button: Accept (disabled)", phone.Screen);

            phone.Tap("Open terms and conditions");
            Assert.Contains("privacy_doc.pdf as application/pdf", phone.Printed);
            // The terms document lands in the external Download folder and must not be empty.
            Assert.True(new FileInfo(Path.Combine(phone.DataDirectory, "external", "Download", "privacy_doc.pdf")).Length > 0);
        }

        [Fact]
        public void The_start_screen_opens_the_contact_centre_and_the_privacy_policy()
        {
            var phone = Phone.Start(_fixture);
            phone.Tap("button: Call the customer connect center");
            phone.Tap("tap: Privacy notice");

            // Both links go to the device browser, as the printed output shows.
            Assert.Contains("[device] Browser https://www.vendor.example/contact-us/Customer-Connect-Center", phone.Printed);
            Assert.Contains("[device] Browser https://www.vendor.example/privacy-notices", phone.Printed);
        }

        [Fact]
        public void App_info_keeps_the_profile_language_and_environment_and_opens_its_documents()
        {
            var phone = Phone.Start(_fixture);
            phone.SignIn(Phone.InternalUser);
            phone.Do("menu");
            phone.Tap("App info");
            // Toggling the switch is checked through a refresh request in the server log.
            phone.Tap("switch:");
            Assert.Contains("POST https://stage.portal.example/RefreshJssesionID -> 200", phone.ServerLog);
            phone.Type("entry 'First name'", "Annette");
            phone.Type("entry 'Number'", "+48 600 100 200");
            phone.Tap("button: Save");
            // The culture is stored as a JSON string inside the preferences JSON, hence the
            // escaped quotes; it is still en-US before the picker changes it.
            Assert.Contains("\"APP_CULTURE_INFO\": \"\\\"en-US\\\"\"", File.ReadAllText(Path.Combine(phone.DataDirectory, "preferences.json")));
            // The picker's new choice is checked only after the restart, through the UI culture.
            phone.Do($"pick {phone.Find("picker:")} 6");

            phone.Tap("button: User manual");
            phone.Tap("button: EULA");
            Assert.Contains("manual_internal.pdf as application/pdf", phone.Printed);
            Assert.Contains("eula.pdf as application/pdf", phone.Printed);

            // Calling asks for confirmation first, and only after Yes does the dialer get the
            // number.
            phone.Tap("button: Call");
            Assert.Contains("alert 'Confirm'", phone.Screen);
            phone.Answer("Yes");
            Assert.Contains("[device] PhoneDialer +48120000000", phone.Printed);

            phone.Tap("button: Licenses");
            Assert.Contains("web: file:///android_asset/myIB3_licenses.html \"Open-source licences\"", phone.Screen);

            // After the restart the profile name, environment and number typed earlier must still
            // be shown.
            phone.Restart();
            phone.Do("menu");
            Assert.Contains("label: Annette", phone.Screen);
            Assert.Contains("Environment: STG", phone.Screen);
            phone.Tap("App info");
            Assert.Contains("entry 'Number': +48 600 100 200", phone.Screen);
            Assert.Contains("label: Version: 3.0.0", phone.Screen);
            string culture = null;
            // CurrentUICulture is per thread, so it is read on the app's loop through Send rather
            // than on the test thread.
            _fixture.Loop.Send(() => culture = System.Globalization.CultureInfo.CurrentUICulture.Name);
            Assert.Equal("pl-PL", culture);
        }

        [Fact]
        public void Logging_out_clears_the_session_and_the_next_start_asks_to_sign_in()
        {
            var phone = Phone.Start(_fixture);
            phone.SignIn(Phone.ExternalUser);
            phone.Do("menu");
            // Logging out returns to the start page, and a restart stays there with the login
            // button.
            phone.Tap("button: Log out");
            Assert.Contains("> StartPage", phone.Screen);

            phone.Restart();
            Assert.Contains("> StartPage", phone.Screen);
            Assert.Contains("button: Login", phone.Screen);
        }
    }
}
