/*
 * Drives the app through Phone, a scripted device started over the shared PhoneFixture, and checks
 * both the text lines of Phone.Screen and the fixture server's Store. Every test first makes its
 * user with NewUser, then starts and signs in a phone with SignedIn. From there it taps, types and
 * answers dialogs by matching screen text, and TapIn reaches icons that belong to a given row.
 * Restart, online or offline, shows what the device kept, and every read or edit of Server.Store
 * happens inside its Sync lock.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Server;
using Xunit;

namespace altavel.Tests
{
    /// <summary>
    /// Favourites, my products, offline copies and pending registrations.
    /// Each test signs in a user of its own, copied from a seed user, so the server's favourites and
    /// registrations it changes are seen by no other test.
    /// </summary>
    [Collection("phone")]
    public class FavoriteTests
    {
        /// <summary>
        /// Shared with every class in the xUnit "phone" collection, so those tests run one after
        /// another; Server.Store is the data the app's requests reach.
        /// </summary>
        private readonly PhoneFixture _fixture;

        public FavoriteTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void External_favourites_group_starred_products_under_favourite_sites_and_delete_after_a_yes()
        {
            // The fresh external user starts with an empty favourites list, so the empty text
            // shows before anything is starred.
            var email = NewUser(Phone.ExternalUser);
            var phone = SignedIn(email);
            phone.Tap("Favorites");
            Assert.Contains("You don't have any favorite items", phone.Screen);

            // The add button's row offers a site icon and a product icon; the site icon opens the
            // site list, where the outline star marks a site as favourite.
            TapIn(phone, "ic_add.png", "site_icon_dravevio_white.svg");
            Assert.Contains("> SitesListPage", phone.Screen);
            TapIn(phone, "Steelworks Krakow", "favorites_icon_abb.svg");
            phone.Do("back");
            TapIn(phone, "ic_add.png", "dravevio_object_32_white.svg");
            Assert.Contains("> UserProductsListPage", phone.Screen);
            TapIn(phone, "AVS-2017-0042", "favorites_icon_abb.svg");
            TapIn(phone, "AVD5-2021-07702", "favorites_icon_abb.svg");
            // Once a product is a favourite, its outline star is replaced by the filled one,
            // abb_star_32.
            Assert.Contains("AVS-2017-0042 | ID: | 700103 | <abb_star_32.svg>", phone.Screen);
            phone.Do("back");

            // 700103 stands under its site (collapsed), 700301 (site 100103) among the other products.
            Assert.Contains("> FavoritesPage", phone.Screen);
            // A starred product whose site is also starred is folded into the site's group;
            // PRODUCTS...1 counts the one product hidden there until the group is tapped.
            Assert.Contains("group: <site_icon_dravevio.svg> | Steelworks Krakow | PL Kraków ul. Ujastek 1 | <dravevio_close_32.svg> | <ic_arrow_expand.png> | PRODUCTS...1", phone.Screen);
            Assert.DoesNotContain("Distribution Solutions | Switchgear", phone.Screen);
            Assert.Contains("tap: Motion | Drives", phone.Screen);
            phone.Tap("PRODUCTS...1");
            Assert.Contains("tap: Distribution Solutions | Switchgear", phone.Screen);

            // Deleting needs a Yes, so the No answer must leave the site listed. The double space
            // in the expected text is part of the app's message and must stay for Contains to
            // match.
            TapIn(phone, "Steelworks Krakow", "dravevio_close_32.svg");
            Assert.Contains("dialog: alert 'Confirm': Are you sure you want to delete  Steelworks Krakow From favorites [Yes | No]", phone.Screen);
            phone.Answer("No");
            Assert.Contains("Steelworks Krakow", phone.Screen);
            TapIn(phone, "Steelworks Krakow", "dravevio_close_32.svg");
            phone.Answer("Yes");
            Assert.DoesNotContain("Steelworks Krakow", phone.Screen);
            // The product row that is not in the site's group stays after the site is deleted.
            Assert.Contains("tap: Motion | Drives", phone.Screen);

            TapIn(phone, "Motion | Drives", "dravevio_close_32.svg");
            // The product dialog says remove, not delete, and names only the first part of the
            // row, Motion.
            Assert.Contains("Are you sure you want to remove  Motion From favorites [Yes | No]", phone.Screen);
            phone.Answer("Yes");
            Assert.Contains("You don't have any favorite items", phone.Screen);
            // After a restart the list is still empty, so the deletions were stored and not just
            // taken off the screen.
            phone.Restart();
            phone.Tap("Favorites");
            Assert.Contains("You don't have any favorite items", phone.Screen);
        }

        [Fact]
        public void Internal_favourites_come_from_the_server_on_two_tabs_and_the_star_deletes_and_adds_there()
        {
            var email = NewUser(Phone.InternalUser);
            var phone = SignedIn(email);
            phone.Tap("Favorites");
            Assert.Contains("> FavoritesInternalPage", phone.Screen);
            // An internal user's favourites come from the server on a page of their own, with
            // country, city, street and ID for each site.
            Assert.Contains("row: Steelworks Krakow | PL | Kraków | ul. Ujastek 1 | 100101", phone.Screen);
            Assert.Contains("row: Tarnów Chemical Plant", phone.Screen);

            TapIn(phone, "Steelworks Krakow", "abb_star_32.svg");
            // The filled star deletes on the server at once: 100101 is dropped and 100104 is kept.
            Assert.Equal(new[] { "100104" }, User(email)["FavouriteSites"].Strings());
            TapIn(phone, "Steelworks Krakow", "favorites_icon_abb.svg");
            // The outline star adds 100101 back at the end of the server's list, after 100104.
            Assert.Equal(new[] { "100104", "100101" }, User(email)["FavouriteSites"].Strings());

            phone.Tap("Favorite products");
            // The products tab shows name, serial, category and installation ID, here 700101.
            Assert.Contains("AV-Drive 880, 22 kW, 400 V | <ico_smallsn.png> | AVD8-2019-00417 | <abb_label_32.svg> | Low voltage AC drives | 700101", phone.Screen);
            TapIn(phone, "AVS-2017-0042", "abb_star_32.svg");
            // Removing AVS-2017-0042 (700103) leaves only 700101 on the server.
            Assert.Equal(new[] { "700101" }, User(email)["FavouriteProducts"].Strings());

            // Leaving and reopening the page loads the list again, and the removed product is not
            // in it.
            phone.Do("back");
            phone.Tap("Favorites");
            phone.Tap("Favorite products");
            Assert.DoesNotContain("AVS-2017-0042", phone.Screen);
        }

        [Fact]
        public void Internal_favourites_keep_a_site_and_a_product_that_open_offline_until_the_copy_is_removed()
        {
            var email = NewUser(Phone.InternalUser);
            var phone = SignedIn(email);
            phone.Tap("Favorites");
            // The download icon keeps an offline copy of the site; the products tab has its own
            // download icon.
            TapIn(phone, "Steelworks Krakow", "dravevio_download_32.svg");
            Assert.Contains("label: Site has been saved", phone.Screen);
            phone.Tap("Favorite products");
            TapIn(phone, "AVD8-2019-00417", "abb_download_32.svg");
            Assert.Contains("label: Product has been saved", phone.Screen);

            // Started offline, the sites list marks the kept site with the offline icon, and the
            // site and its kept product open from the copies.
            phone.Restart(offline: true);
            phone.Tap("Sites list");
            Assert.Contains("row: <dravevio_offline_32.svg> | Steelworks Krakow | Kraków | ul. Ujastek 1 | 100101 |", phone.Screen);
            phone.Tap("tap: Steelworks Krakow");
            Assert.Contains("> SiteDetailsPage", phone.Screen);
            phone.Tap("| Products");
            phone.Tap("tap: <dravevio_object_32.svg> | AV-Drive 880, 22 kW, 400 V | <ico_smallsn.png> | AVD8-2019-00417");
            Assert.Contains("> ProductDetailsPage", phone.Screen);
            Assert.Contains("Rolling mill cooling fan 1 drive", phone.Screen);

            phone.Restart();
            phone.Tap("Favorites");
            // The delete icon removes only the kept copy, after a Yes; a No must leave the offline
            // icon in place.
            TapIn(phone, "Steelworks Krakow", "delete_icon_dravevio.svg");
            Assert.Contains("dialog: confirm 'Confirm': Are you sure you want to remove  Steelworks Krakow From the saved list [Yes | No]", phone.Screen);
            phone.Answer("No");
            Assert.Contains("row: <dravevio_offline_32.svg> | Steelworks Krakow", phone.Screen);
            TapIn(phone, "Steelworks Krakow", "delete_icon_dravevio.svg");
            phone.Answer("Yes");
            Assert.Contains("label: Site has been deleted from the saved list", phone.Screen);
            // After the copy is deleted, the row no longer starts with the offline icon, but the
            // site is still a favourite.
            Assert.Contains("row: Steelworks Krakow", phone.Screen);

            // Offline again, the site is gone from the sites list because no copy is left.
            phone.Restart(offline: true);
            phone.Tap("Sites list");
            Assert.DoesNotContain("Steelworks Krakow", phone.Screen);
        }

        [Fact]
        public void My_products_load_page_after_page_search_and_lead_to_a_new_product()
        {
            // 16 products: one page of 15 and a second of 1.
            string[] ids = null;
            // The change callback runs inside NewUser's lock on store.Sync; taking the same lock
            // again here works because C# locks are reentrant for the thread that holds them.
            var email = NewUser(Phone.ExternalUser, user =>
            {
                // IDs are the new e-mail plus 1 to 16, so they belong to this test's user alone.
                ids = Enumerable.Range(1, 16).Select(i => user.Str("Email") + "-" + i).ToArray();
                lock (_fixture.Server.Store.Sync)
                {
                    foreach (var id in ids)
                    {
                        // Each of the 16 products is built from product 700101 with its own
                        // installation ID and serial.
                        var product = _fixture.Server.Store.FindProduct("700101").Copy();
                        product["InstallationId"] = id;
                        // The serial takes the digits after the last hyphen, padded to two: an ID
                        // ending in -1 gives SN-01, and one ending in -16 gives SN-16. The last
                        // hyphen is used because the e-mail itself starts with fav-.
                        product["SerialNumber"] = "SN-" + id.Substring(id.LastIndexOf('-') + 1).PadLeft(2, '0');
                        _fixture.Server.Store.Section("products").Add(product);
                    }
                }
                // The user's Products list names exactly these 16 IDs.
                user["Products"] = new JsonArray(ids.Select(x => (JsonNode)x).ToArray());
            });
            var phone = SignedIn(email);
            phone.Tap("Favorites");
            // The product icon next to the add button opens this user's products.
            TapIn(phone, "ic_add.png", "dravevio_object_32_white.svg");

            // Sixteen rows on screen means the second page, which holds the 16th product, was
            // loaded as well.
            Assert.Equal(16, phone.Screen.Split('\n').Count(x => x.Contains("row: <ico_smallproduct.png>")));
            Assert.Contains("SN-01", phone.Screen);
            Assert.Contains("SN-16", phone.Screen);

            phone.Type("search:", "SN-1");
            // SN-1 matches SN-10 to SN-16, which is seven rows; SN-01 to SN-09 contain SN-0 and
            // drop out.
            Assert.Equal(7, phone.Screen.Split('\n').Count(x => x.Contains("row: <ico_smallproduct.png>")));
            Assert.DoesNotContain("SN-02", phone.Screen);
            // An empty search brings back the full list.
            phone.Type("search:", "");
            Assert.Contains("SN-02", phone.Screen);

            phone.Tap("button: +");
            Assert.Contains("> NewProductPage", phone.Screen);
        }

        [Fact]
        public void External_pending_registrations_list_a_registered_site_and_product_as_pending()
        {
            var email = NewUser(Phone.ExternalUser);
            var phone = SignedIn(email);
            // The site is created from the product form: it is registered there, confirmed with
            // Ok, and then chosen for the product.
            phone.Tap("Add product");
            phone.Tap("tap: Site");
            phone.Tap("button: +");
            phone.FillNewSite("Wawel Boiler Room", "Kraków", "Rynek Główny 1", "31-042");
            phone.Tap("button: Register new site");
            phone.Answer("Ok");
            phone.Tap("tap: Wawel Boiler Room");
            // The Site field now names the new site.
            Assert.Contains("tap: Site | * | Wawel Boiler Room", phone.Screen);
            phone.TypeAfter("label: Serial number", "AVM3-2022-20817");
            phone.Tap("tap: <ico_findfc.png>");
            phone.Tap("button: Save product");
            // Saving a product with a pending site gives a waiting-for-approval message.
            Assert.Contains("is waiting for approval", phone.Screen);
            phone.Answer("Ok");

            // The product registered the phone's pending site with it: both wait for approval on the server.
            string siteId;
            // Under the store lock the test checks three things: the site is not approved, its
            // site registration has status PEN, and a product with the entered serial points at
            // the site's ServisId.
            lock (_fixture.Server.Store.Sync)
            {
                var site = _fixture.Server.Store.Find("sites", "Name", "Wawel Boiler Room");
                siteId = site.Str("ServisId");
                Assert.False(site.Bool("IsApproved"));
                Assert.Equal("PEN", _fixture.Server.Store.Find("siteRegistrations", "SiteId", siteId).Str("Status"));
                Assert.Contains(_fixture.Server.Store.Section("products").Objects(), x => x.Str("SerialNumber") == "AVM3-2022-20817" && x.Str("SiteId") == siteId);
            }

            phone.Tap("Pending registrations");
            Assert.Contains("> MyActivitiesPage", phone.Screen);
            // The pending row shows the ID the server gave the site.
            Assert.Contains($"row: Site Name: Wawel Boiler Room | ID: {siteId} | Pending", phone.Screen);
            phone.Tap("tap: <dravevio_object_32_white.svg> | Products");
            // The product row's registration date is today's date in yyyy-MM-dd form.
            Assert.Contains($"row: S/N: AVM3-2022-20817 | Category: Low voltage motors | Reg Date: {DateTime.Today:yyyy-MM-dd} | Pending", phone.Screen);
        }

        [Fact]
        public void Internal_pending_registrations_show_the_site_registrations_with_server_statuses_and_open_the_site()
        {
            var email = NewUser(Phone.InternalUser);
            var phone = SignedIn(email);
            // Registering a site: the server takes the registration as pending and the app keeps it.
            phone.Tap("Sites list");
            phone.Tap("button: +");
            // An internal site needs its industry usage picked from a list before Register site.
            phone.FillInternalSite("Tarnów Boiler House", "Tarnów", "ul. Kwiatkowskiego 8", "Azot Tarnów S.A.");
            phone.Tap("tap: Industry usage");
            phone.Tap("item: Chemicals");
            phone.Tap("button: Register site");
            phone.Answer("Ok");

            phone.Do("menu");
            phone.Tap("Pending registrations");
            Assert.Contains("> PendingRegistrationsInternalPage", phone.Screen);
            JsonObject registration;
            lock (_fixture.Server.Store.Sync)
            {
                // The test's user made exactly one registration, so Single finds it; Single would
                // throw on none or on more than one.
                registration = _fixture.Server.Store.Section("siteRegistrations").Objects().Single(r => r.Str("UserName") == email);
            }
            // The row text up to the status is built from the server's RegistrationId and
            // StatusDate, so one prefix checks both Pending and Approved.
            var row = $"row: Site name: Tarnów Boiler House | ID: {registration.Str("RegistrationId")} | {registration.Str("StatusDate")} | ";
            Assert.Contains(row + "Pending", phone.Screen);

            lock (_fixture.Server.Store.Sync)
            {
                // Setting the stored status to APR has the same effect as an approval on the
                // server; the page must be left and opened again to fetch it.
                _fixture.Server.Store.Section("siteRegistrations").Objects().Single(r => r.Str("UserName") == email)["Status"] = "APR";
            }
            phone.Do("back");
            phone.Do("menu");
            phone.Tap("Pending registrations");
            // APR shows as Approved, just as PEN showed as Pending.
            Assert.Contains(row + "Approved", phone.Screen);
            // An approved registration opens its site's details.
            phone.Tap("Tarnów Boiler House");
            Assert.Contains("> SiteDetailsPage", phone.Screen);
            Assert.Contains("Tarnów Boiler House", phone.Screen);
        }

        [Fact]
        public void A_deleted_favourite_site_stays_gone_when_a_later_deletion_rebuilds_the_list()
        {
            var email = NewUser(Phone.ExternalUser);
            var phone = SignedIn(email);
            phone.Tap("Sites list");
            // Both sites are starred from the sites list, and the product from the add button's
            // product list.
            TapIn(phone, "Steelworks Krakow", "favorites_icon_abb.svg");
            TapIn(phone, "Katowice Distribution Centre", "favorites_icon_abb.svg");
            phone.Do("back");
            phone.Tap("Favorites");
            TapIn(phone, "ic_add.png", "dravevio_object_32_white.svg");
            TapIn(phone, "AVD5-2021-07702", "favorites_icon_abb.svg");
            phone.Do("back");

            // Steelworks Krakow is deleted first; then the remaining group is expanded and its one
            // product deleted, which rebuilds the list a second time.
            TapIn(phone, "Steelworks Krakow", "dravevio_close_32.svg");
            phone.Answer("Yes");
            phone.Tap("PRODUCTS...1");
            TapIn(phone, "PRODUCTS...1", "dravevio_close_32.svg");
            phone.Answer("Yes");

            // Only Katowice Distribution Centre remains: the product is gone, and the second
            // rebuild did not bring back the deleted site.
            Assert.Contains("Katowice Distribution Centre", phone.Screen);
            Assert.DoesNotContain("Motion | Drives", phone.Screen);
            Assert.DoesNotContain("Steelworks Krakow", phone.Screen);
        }

        [Fact]
        public void Offline_external_favourites_open_a_site_from_its_kept_copy_and_a_site_without_one_stays_shut()
        {
            var email = NewUser(Phone.ExternalUser);
            var phone = SignedIn(email);
            phone.Tap("Sites list");
            // Steelworks Krakow is starred and downloaded; Katowice Distribution Centre is only
            // starred.
            TapIn(phone, "Steelworks Krakow", "favorites_icon_abb.svg");
            TapIn(phone, "Steelworks Krakow", "dravevio_download_32.svg");
            TapIn(phone, "Katowice Distribution Centre", "favorites_icon_abb.svg");

            phone.Restart(offline: true);
            phone.Tap("Favorites");
            // Offline, a site with no kept copy does not open, and the phone stays on
            // FavoritesPage.
            phone.Tap("tap: <site_icon_dravevio.svg> | Katowice Distribution Centre");
            Assert.Contains("> FavoritesPage", phone.Screen);
            // The kept site opens its details, with its map pin.
            phone.Tap("tap: <site_icon_dravevio.svg> | Steelworks Krakow");
            Assert.Contains("> SiteDetailsPage", phone.Screen);
            Assert.Contains("pin: Steelworks Krakow", phone.Screen);
        }

        [Fact]
        public void Internal_favourites_need_the_network_and_no_kept_registration_asks_the_server_for_nothing()
        {
            var email = NewUser(Phone.InternalUser);
            var phone = SignedIn(email);
            // Offline, internal favourites do not open; the app goes back to the menu with an
            // online-only label.
            phone.Restart(offline: true);
            phone.Tap("Favorites");
            Assert.Contains("> MenuPage", phone.Screen);
            Assert.Contains("label: Online mode only", phone.Screen);

            phone.Restart();
            // Recording the log length first lets the check below look only at requests made after
            // this point.
            var before = phone.ServerLog.Length;
            phone.Do("menu");
            phone.Tap("Pending registrations");
            Assert.Contains("> PendingRegistrationsInternalPage", phone.Screen);
            Assert.Contains("label: No pending registrations", phone.Screen);
            // With no registration kept on the device, the statuses request is never sent.
            Assert.DoesNotContain("myib-site-registration-post-statuses", phone.ServerLog.Substring(before));
        }

        // ---- helpers ----

        /// <summary>Taps the first image `mark` (a tap of its own) below the line holding `row`.</summary>
        private static string TapIn(Phone phone, string row, string mark)
        {
            // Only lines starting with '[' count as items. The first such line containing row
            // anchors the search, and the first later item showing 'tap: <mark>' is tapped, using
            // the number TestHelpers.NumberOf gives for that line. First throws if no such item
            // follows, so a missing icon also fails the test.
            var lines = phone.Screen.Split('\n').ToList();
            var start = lines.FindIndex(x => x.StartsWith("[") && x.Contains(row));
            // The failure message carries the whole screen, to show what was there instead.
            Assert.True(start >= 0, $"'{row}' is not on the screen:\n{phone.Screen}");
            var line = lines.Skip(start + 1).First(x => x.StartsWith("[") && x.Contains("tap: <" + mark + ">"));
            return phone.Do("tap " + TestHelpers.NumberOf(line));
        }

        private Phone SignedIn(string email)
        {
            // Phone.Start makes a new phone on the fixture; sign-in must end on MenuPage, and the
            // screen becomes the failure message if it does not.
            var phone = Phone.Start(_fixture);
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
            // The new address is fav- plus eight hex digits of a new Guid, with the seed's domain
            // after the @, so it differs from the seed and, in practice, from other tests' users.
            var email = "fav-" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@" + seedEmail.Split('@')[1];
            lock (store.Sync)
            {
                // Email is replaced and change is applied to what Copy returned, all before the
                // user is added to the users section and within one hold of the lock.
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
                // Read under the lock, so asserts see FavouriteSites and FavouriteProducts as the
                // server holds them at the time of the call.
                return _fixture.Server.Store.FindUser(email).Copy();
            }
        }
    }
}
