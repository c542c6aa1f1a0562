using System;
using System.Linq;
using System.Text.Json.Nodes;
using Server;
using Xunit;

namespace altavel.Tests
{
    /// <summary>
    /// Issue 9: favourites (J19), my products (J19b), offline copies (J18) and pending registrations (J21).
    /// Each test signs in a user of its own, copied from a seed user, so the server's favourites and
    /// registrations it changes are seen by no other test.
    /// </summary>
    [Collection("phone")]
    public class FavoriteTests
    {
        private readonly PhoneFixture _fixture;

        public FavoriteTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void J19_external_favourites_hold_what_my_products_starred_and_delete_after_a_yes()
        {
            var phone = SignedIn(NewUser(Phone.ExternalUser));
            phone.Tap("Favorites");
            Assert.Contains("You don't have any favorite items", phone.Screen);

            TapIn(phone, "ic_add.png", "dravevio_object_32_white.svg");
            Assert.Contains("> UserProductsListPage", phone.Screen);
            TapIn(phone, "AVD8-2019-00417", "favorites_icon_abb.svg");
            Assert.Contains("AVD8-2019-00417 | ID: | 700101 | <abb_star_32.svg>", phone.Screen);
            phone.Do("back");

            Assert.Contains("> FavoritesPage", phone.Screen);
            Assert.Contains("tap: Low voltage AC drives | Rolling mill cooling fan 1 drive", phone.Screen);
            phone.Tap("dravevio_close_32.svg");
            Assert.Contains("dialog: alert 'Confirm': Are you sure you want to remove  Low voltage AC drives From favorites [Yes | No]", phone.Screen);
            phone.Answer("No");
            Assert.Contains("Rolling mill cooling fan 1 drive", phone.Screen);
            phone.Tap("dravevio_close_32.svg");
            phone.Answer("Yes");
            Assert.Contains("You don't have any favorite items", phone.Screen);
        }

        // ---- helpers ----

        /// <summary>Taps the first element marked `mark` below the line holding `row`.</summary>
        private static string TapIn(Phone phone, string row, string mark)
        {
            var lines = phone.Screen.Split('\n').ToList();
            var start = lines.FindIndex(x => x.StartsWith("[") && x.Contains(row));
            Assert.True(start >= 0, $"'{row}' is not on the screen:\n{phone.Screen}");
            var line = lines.Skip(start + 1).First(x => x.StartsWith("[") && x.Contains(mark));
            return phone.Do("tap " + line.Substring(1, line.IndexOf(']') - 1));
        }

        private Phone SignedIn(string email, bool offline = false)
        {
            var phone = Phone.Start(_fixture, offline);
            phone.SignIn(email);
            Assert.True(phone.Screen.Contains("> MenuPage"), phone.Screen);
            return phone;
        }

        /// <summary>
        /// A user of the server's data copied from a seed user under a new e-mail; change edits the copy.
        /// </summary>
        private string NewUser(string seedEmail, Action<JsonObject> change = null)
        {
            var store = _fixture.Server.Store;
            var email = "fav-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@" + seedEmail.Split('@')[1];
            lock (store.Sync)
            {
                var user = store.FindUser(seedEmail).Copy();
                user["Email"] = email;
                change?.Invoke(user);
                store.Section("users").Add(user);
            }
            return email;
        }

        private JsonObject User(string email)
        {
            lock (_fixture.Server.Store.Sync)
            {
                return _fixture.Server.Store.FindUser(email).Copy();
            }
        }
    }
}
