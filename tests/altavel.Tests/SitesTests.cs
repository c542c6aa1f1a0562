/*
 * These xUnit tests drive a scripted phone through the sites features for the external and the
 * internal user, and assert on the text lines the phone reports in Screen, on what it prints, on
 * its preferences.json and on the shared server store. Every test but one begins with Sites, which
 * starts a phone, signs in and opens the sites list. Tests that change shared state set it up in
 * try and restore it in finally: one adds sites to the server store under its lock, and another
 * sets the ALTAVEL_POSITION environment variable. The helpers at the end cut rows, tabs,
 * preferences and server records out of that state, so each assertion compares plain strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading;
using Server;
using Xunit;

namespace altavel.Tests
{
    /// <summary>
    /// The sites list, the sites map, registering a site, picking a place on the map, site details
    /// and the location tree, for the external and the internal user.
    /// </summary>
    [Collection("phone")]
    public class SitesTests
    {
        /// <summary>
        /// xUnit hands every class in the "phone" collection the same fixture and runs those
        /// classes one at a time, so its server store is shared between tests and anything a test
        /// adds must be removed again.
        /// </summary>
        private readonly PhoneFixture _fixture;

        public SitesTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// External users see their own sites, ordered nearest first; the search filters that list,
        /// and a favourite is kept on the phone under a key that ends with the user name.
        /// </summary>
        [Fact]
        public void External_list_is_nearest_first_searched_favourited_and_opens_a_site()
        {
            var phone = Sites(Phone.ExternalUser);

            // A list row is one line that joins name, city, street, site id and distance with " |
            // ", so the whole row is matched at once.
            Assert.Contains("Steelworks Krakow | Kraków | ul. Ujastek 1 | 100101 | 10.82 km from you", phone.Screen);
            // Find gives a position in Screen, so comparing two positions checks on-screen order.
            Assert.True(phone.Find("Steelworks Krakow") < phone.Find("Katowice Distribution Centre"));
            Assert.DoesNotContain("Wieliczka", phone.Screen);

            // Clearing the search with an empty string must bring back the full list, not leave
            // the filtered one.
            phone.Type("search 'Search site by name'", "kato");
            Assert.DoesNotContain("Steelworks Krakow", phone.Screen);
            Assert.Contains("Katowice Distribution Centre", phone.Screen);
            phone.Type("search 'Search site by name'", "");
            Assert.Contains("Steelworks Krakow", phone.Screen);

            // The favourite icon is one of the lines under the row, so TapInRow is used rather
            // than tapping the row itself, which would open the site.
            TapInRow(phone, "Katowice Distribution Centre", "favorites_icon_abb.svg");
            Assert.Contains("abb_star_32.svg", Row(phone, "Katowice Distribution Centre"));
            Assert.Contains("Katowice Distribution Centre", Preferences(phone, "FAVORITES_SITES" + Phone.ExternalUser));

            phone.Tap("tap: Katowice Distribution Centre");
            Assert.Contains("> SiteDetailsPage", phone.Screen);
            Assert.Contains("pin: Katowice Distribution Centre at 50.2520,19.0390", phone.Screen);
        }

        /// <summary>
        /// Internal users start from the sites near their position, and the search also finds sites
        /// outside that list; favourites live on the server user record, not in preferences.
        /// </summary>
        [Fact]
        public void Internal_list_shows_nearby_sites_searches_the_server_and_keeps_favourites_there()
        {
            var phone = Sites(Phone.InternalUser);

            Assert.Contains("Current Location: PL, Kraków", phone.Screen);
            // The expected order Steelworks Krakow, Wieliczka, Tarnów is the order of distance
            // from the Kraków position shown above.
            Assert.True(phone.Find("Steelworks Krakow") < phone.Find("Wieliczka Water Treatment Plant"));
            Assert.True(phone.Find("Wieliczka Water Treatment Plant") < phone.Find("Tarnów Chemical Plant"));
            Assert.DoesNotContain("Warsaw", phone.Screen);

            phone.Type("search 'Search by site name or ID'", "warsaw");
            // Warsaw at 246.50 km is outside the starting list, so finding it shows the search is
            // not limited to the loaded rows.
            Assert.Contains("Warsaw Data Centre WAW2 | Warszawa | ul. Konstruktorska 5 | 100105 | 246.50 km from you", phone.Screen);
            Assert.DoesNotContain("Steelworks Krakow", phone.Screen);
            phone.Type("search 'Search by site name or ID'", "");
            Assert.DoesNotContain("Warsaw", phone.Screen);

            // Tapping the plain icon adds site 100102 and tapping the star that replaces it
            // removes it again, so the server list is checked after each tap.
            TapInRow(phone, "Wieliczka Water Treatment Plant", "favorites_icon_abb.svg");
            Assert.Contains("100102", Favourites(phone, "FavouriteSites"));
            TapInRow(phone, "Wieliczka Water Treatment Plant", "abb_star_32.svg");
            Assert.DoesNotContain("100102", Favourites(phone, "FavouriteSites"));

            phone.Tap("tap: Tarnów Chemical Plant");
            Assert.Contains("pin: Tarnów Chemical Plant at 50.0190,20.9880", phone.Screen);
        }

        /// <summary>
        /// On the external map every pin shows the street in brackets, and the map search filters
        /// pins the same way the list search filters rows.
        /// </summary>
        [Fact]
        public void Map_icon_shows_the_sites_as_pins_and_a_pin_opens_its_site()
        {
            var phone = Sites(Phone.ExternalUser);
            phone.Tap("dravevio_location_32.svg");
            Assert.Contains("> SitesListMapPage", phone.Screen);
            Assert.Contains("pin: Steelworks Krakow (ul. Ujastek 1) at 50.0860,20.0930", phone.Screen);
            phone.Type("search", "kato");
            Assert.DoesNotContain("pin: Steelworks Krakow", phone.Screen);
            phone.Tap("pin: Katowice Distribution Centre");
            Assert.Contains("> SiteDetailsPage", phone.Screen);

            phone = Sites(Phone.InternalUser);
            phone.Tap("dravevio_location_32.svg");
            // The internal map is a separate page that draws a 100 km circle around the user's
            // position, so Warsaw gets no pin.
            Assert.Contains("> SitesMapInternalPage", phone.Screen);
            Assert.Contains("Radius = 100.000 km", phone.Screen);
            Assert.Contains("circle: centre 50.0677,19.9472, radius 100 km", phone.Screen);
            Assert.Contains("pin: Tarnów Chemical Plant (ul. Kwiatkowskiego 8) at 50.0190,20.9880", phone.Screen);
            Assert.DoesNotContain("pin: Warsaw", phone.Screen);
            phone.Tap("pin: Wieliczka Water Treatment Plant");
            Assert.Contains("pin: Wieliczka Water Treatment Plant at 49.9870,20.0650", phone.Screen);
        }

        /// <summary>
        /// An external registration is kept only on the phone as a pending entry; the check on the
        /// server's "sites" section makes sure nothing was sent there.
        /// </summary>
        [Fact]
        public void External_new_site_is_kept_pending_and_listed()
        {
            var phone = Sites(Phone.ExternalUser);
            phone.Tap("button: +");
            phone.FillNewSite("Nowa Huta Plant", "Kraków", "Rynek Główny 1", "31-042");

            phone.Tap("button: Register new site");
            Assert.Contains("dialog: alert 'Info': Site registration has been started", phone.Screen);
            phone.Answer("Ok");

            Assert.Contains("> SitesListPage", phone.Screen);
            Assert.Contains("Nowa Huta Plant | <ico_warning.png> | Site not approved | Kraków | Rynek Główny 1, Kraków, Poland", phone.Screen);
            Assert.Contains("\"Status\":\"Pending\"", Preferences(phone, "SITES_NOT_CONFIRMED" + Phone.ExternalUser));
            Assert.Null(phone.Server.Store.Section("sites").Objects().FirstOrDefault(s => s.Str("Name") == "Nowa Huta Plant"));
        }

        /// <summary>
        /// An internal registration is stored by the server in "siteRegistrations" with status
        /// "PEN", and the phone keeps a pending entry that points at it.
        /// </summary>
        [Fact]
        public void Internal_registration_is_stored_by_the_server_and_kept_pending_for_the_user()
        {
            var phone = Sites(Phone.InternalUser);
            phone.Tap("button: +");
            phone.FillInternalSite("Tarnów Compressor Station 2", "Tarnów", "ul. Kwiatkowskiego 8", "Azot Tarnów S.A.");
            // The Region entry is found as the line right after its label and filled with a typed
            // command.
            phone.Do($"type {phone.Find("label: Region") + 1} Małopolskie");
            phone.Tap("tap: Industry usage");
            Assert.Contains("item: Water and wastewater", phone.Screen);
            phone.Tap("item: Chemicals");

            phone.Tap("button: Register site");
            Assert.Contains("dialog: alert 'Success': Site registration is pending", phone.Screen);
            phone.Answer("Ok");

            var registration = Registration(phone, "Tarnów Compressor Station 2");
            Assert.Equal("PEN", registration.Str("Status"));
            Assert.Equal(Phone.InternalUser, registration.Str("UserName"));
            Assert.Equal("Chemicals", registration.Str("SiteType"));
            // The address given is the street of Tarnów Chemical Plant, whose pin shows longitude
            // 20.9880, so the stored "20.988" comes from the address and not from the phone's
            // position.
            Assert.Equal("20.988", registration.Str("Longitude"));
            // The RegId in the local pending entry must equal the server's RegistrationId; this is
            // what ties the two records together.
            Assert.Contains("\"RegId\":\"" + registration.Str("RegistrationId") + "\"", Preferences(phone, "SITES_PENDING" + Phone.InternalUser));
            Assert.Contains("Tarnów Compressor Station 2 | <ico_warning.png> | Site not approved", phone.Screen);
        }

        /// <summary>
        /// The map opens centred on a fixed point, a typed coordinate stands for a tap on the map,
        /// and the address is only filled in after the user answers "Correct".
        /// </summary>
        [Fact]
        public void A_place_picked_on_the_map_fills_the_address_after_the_confirmation()
        {
            var phone = Sites(Phone.ExternalUser);
            phone.Tap("button: +");
            phone.Tap("dravevio_map_32.svg");
            Assert.Contains("map: centre 50.0647,19.9450", phone.Screen);

            phone.Type("map:", "49.9870,20.0620");
            phone.Tap("button: Save");
            Assert.Contains("'Is the selected address correct?': Street: Rynek Górny City: Wieliczka ZipCode: 32-020", phone.Screen);
            // "Try again" must leave the user on the map so another place can be picked; only then
            // is the place saved again and accepted.
            phone.Answer("Try again");
            Assert.Contains("> SelectFromMapPage", phone.Screen);

            phone.Tap("button: Save");
            phone.Answer("Correct");
            Assert.Contains("> NewSitePage", phone.Screen);
            Assert.Contains("tap: Country | * | Poland", phone.Screen);
            Assert.Contains("entry: Wieliczka", phone.Screen);
            Assert.Contains("entry: Rynek Górny", phone.Screen);
            Assert.Contains("entry: 32-020", phone.Screen);
        }

        /// <summary>
        /// On the internal form the picked place also fills Region and shows the longitude as a
        /// label, 20.0619 for the typed 20.0620, so the exact shown text is asserted.
        /// </summary>
        [Fact]
        public void Internal_registration_takes_the_place_picked_on_the_map()
        {
            var phone = Sites(Phone.InternalUser);
            phone.Tap("button: +");
            phone.Tap("dravevio_map_32.svg");
            phone.Type("map:", "49.9870,20.0620");
            phone.Tap("button: Save");
            phone.Answer("Correct");

            Assert.Contains("> RegisterSiteInternalPage", phone.Screen);
            Assert.Contains("tap: Country | * | Poland", phone.Screen);
            Assert.Equal(phone.Find("label: Region") + 1, phone.Find("entry: Małopolskie"));
            Assert.Contains("entry: Wieliczka", phone.Screen);
            Assert.Contains("entry: Rynek Górny", phone.Screen);
            Assert.Contains("entry: 32-020", phone.Screen);
            Assert.Contains("label: 20.0619", phone.Screen);

            // Here the entry sits two lines after its label, not one as for Region, so the offsets
            // differ on purpose.
            phone.Do($"type {phone.Find("label: Site name") + 2} Wieliczka Pump Station");
            phone.Do($"type {phone.Find("label: Operator name") + 2} Wodociągi Wieliczka");
            phone.Tap("tap: Industry usage");
            phone.Tap("item: Water and wastewater");
            phone.Tap("button: Register site");
            phone.Answer("Ok");

            var registration = Registration(phone, "Wieliczka Pump Station");
            Assert.Equal("Wieliczka", registration.Str("City"));
            Assert.Equal("Poland", registration.Str("Country"));
            Assert.Contains("Wieliczka Pump Station | <ico_warning.png> | Site not approved", phone.Screen);
        }

        /// <summary>
        /// External details have five tabs in this order, and each tab is checked by one thing it
        /// must show.
        /// </summary>
        [Fact]
        public void External_site_details_show_details_documents_contracts_products_and_statistics()
        {
            var phone = Sites(Phone.ExternalUser);
            phone.Tap("tap: Steelworks Krakow");
            Assert.Equal(new[] { "Site details", "Documents", "Contracts", "Products", "Statistics" }, Tabs(phone));
            Assert.Contains("pin: Steelworks Krakow at 50.0860,20.0930", phone.Screen);

            phone.Tap("| Documents");
            // The attachment row shows the size after "Size:" as "843 B", which is checked as the
            // full text of the row.
            Assert.Contains("row: Single line diagram.pdf | Size: | 843 B", phone.Screen);
            phone.Tap("tap: Single line diagram.pdf");
            phone.Answer("Yes");
            // Answering "Yes" must hand the file to the platform viewer; the printed name has no
            // spaces and the type is given as application/pdf.
            Assert.Contains("[android] open ", phone.Printed);
            Assert.Contains("Singlelinediagram.pdf as application/pdf", phone.Printed);

            phone.Tap("| Contracts");
            Assert.Contains("SC-2023-0117 | Description | Full service agreement, 8 h response | Expiration date | 2026-12-31", phone.Screen);

            phone.Tap("| Products");
            // Seven product rows match the "Installations: 7" asserted on the Statistics tab.
            Assert.Equal(7, phone.Screen.Split('\n').Count(l => l.Contains("row: <dravevio_object_32.svg>")));
            phone.Type("search:", "AVB");
            Assert.Contains("AVB-2017-5521", phone.Screen);
            Assert.DoesNotContain("AVD8-2019-00417", phone.Screen);

            phone.Tap("| Statistics");
            Assert.Contains("label: Installations: 7", phone.Screen);
            Assert.Contains("label: Installations on contract: 6", phone.Screen);
            Assert.Contains("label: Lifecycle name: Limited", phone.Screen);
        }

        /// <summary>
        /// Internal details drop Documents and Contracts and add Locations; the products list takes
        /// filters from a popup.
        /// </summary>
        [Fact]
        public void Internal_site_details_show_details_products_with_filters_locations_and_statistics()
        {
            var phone = Sites(Phone.InternalUser);
            phone.Tap("tap: Steelworks Krakow");
            Assert.Equal(new[] { "Site details", "Products", "Locations", "Statistics" }, Tabs(phone));

            phone.Tap("| Products");
            Assert.Contains("AV-Relay 615 feeder protection", phone.Screen);
            phone.Tap("| Filters");
            Assert.Contains("popup: ProductsFiltersInternalPopupPage", phone.Screen);
            // Choosing item 4 of the picker must leave exactly the two Circuit breakers rows, the
            // same 2 that the CATEGORIES statistics report below.
            phone.Do($"pick {phone.Find("picker:")} 4");
            phone.Tap("button: Ok");
            Assert.Contains("tap: Clear filters", phone.Screen);
            Assert.Equal(2, phone.Screen.Split('\n').Count(l => l.Contains("| Circuit breakers |") && l.Contains("row:")));
            phone.Tap("tap: Clear filters");
            Assert.Contains("AV-Relay 615 feeder protection", phone.Screen);

            phone.Tap("| Statistics");
            phone.Tap("tap: CATEGORIES");
            Assert.Contains("row: 2 | 2 | Circuit breakers", phone.Screen);
        }

        /// <summary>
        /// Tapping a location row goes one level down, a product row shows its sub-products, and
        /// the breadcrumb taps go back up.
        /// </summary>
        [Fact]
        public void Internal_locations_tab_walks_the_tree_and_opens_a_location()
        {
            var phone = Sites(Phone.InternalUser);
            phone.Tap("tap: Steelworks Krakow");
            phone.Tap("| Locations");
            Assert.Contains("row: <dravevio_factory.svg> | Location | Hot rolling mill", phone.Screen);
            Assert.Contains("row: <dravevio_factory.svg> | Location | Substation 1", phone.Screen);

            phone.Tap("row: <dravevio_factory.svg> | Location | Substation 1");
            Assert.Contains("tap: Steelworks Krakow/Substation 1", phone.Screen);
            Assert.Contains("Product | AV-Switch ZS 12 kV switchgear line | Medium voltage switchgear | AVS-2017-0042", phone.Screen);
            phone.Tap("row: <dravevio_object_32.svg> | Product | AV-Switch ZS");
            Assert.Contains("AVB-2017-5521", phone.Screen);
            Assert.Contains("AVB-2017-5522", phone.Screen);

            // Tapping the Substation 1 breadcrumb returns to that level with the sub-products
            // folded away again.
            phone.Tap("<dravevio_caret-right_32.svg> | Substation 1");
            Assert.Contains("AV-Switch ZS 12 kV switchgear line", phone.Screen);
            Assert.DoesNotContain("AVB-2017-5521", phone.Screen);
            phone.Tap("tap: Root Site");
            Assert.Contains("Location | Hot rolling mill", phone.Screen);

            // The tap goes to the line after the matched row text, which opens the location's
            // details page rather than moving down into it.
            phone.Do("tap " + (phone.Find("Location | Hot rolling mill") + 1));
            Assert.Contains("> LocationDetailsPage", phone.Screen);
            Assert.Contains("label: Hot rolling mill", phone.Screen);
            Assert.Contains("label: Building", phone.Screen);
            Assert.Contains("label: N-1001", phone.Screen);
        }

        /// <summary>
        /// An empty form and an address that cannot be placed both keep the user on the form, and
        /// neither leaves a stored record behind.
        /// </summary>
        [Fact]
        public void Registering_a_site_refuses_an_empty_field_and_an_address_geocoding_cannot_place()
        {
            var phone = Sites(Phone.ExternalUser);
            phone.Tap("button: +");
            phone.Tap("button: Register new site");
            Assert.Contains("label: You have to fill all", phone.Screen);

            phone.FillNewSite("Nowhere Works", "Atlantis", "Deep Street 1", "00-000");
            phone.Tap("button: Register new site");
            Assert.Contains("label: Incorrect site address", phone.Screen);
            Assert.Contains("> NewSitePage", phone.Screen);
            // Preferences returns null when no key starts with the prefix, so this checks that no
            // pending entry was written.
            Assert.Null(Preferences(phone, "SITES_NOT_CONFIRMED" + Phone.ExternalUser));

            phone = Sites(Phone.InternalUser);
            phone.Tap("button: +");
            // The count is read before the form is filled, so any registration sent by the failed
            // attempt would change it.
            int registrations = phone.Server.Store.Section("siteRegistrations").Count;
            phone.FillInternalSite("No Operator Site", "Tarnów", "ul. Kwiatkowskiego 8");
            phone.Tap("button: Register site");
            Assert.Contains("label: You have to fill all", phone.Screen);
            Assert.Equal(registrations, phone.Server.Store.Section("siteRegistrations").Count);
        }

        /// <summary>
        /// Moving the current location with the map runs the same search again from the new point,
        /// which changes the distance from 246.50 km to 7.23 km.
        /// </summary>
        [Fact]
        public void Internal_search_runs_again_around_a_place_picked_on_the_map()
        {
            var phone = Sites(Phone.InternalUser);
            phone.Type("search 'Search by site name or ID'", "warsaw");
            Assert.Contains("100105 | 246.50 km from you", phone.Screen);

            phone.Tap("tap: Current Location");
            phone.Type("map:", "52.2477,21.0144");
            phone.Tap("button: Save");
            phone.Answer("Correct");

            Assert.Contains("> SitesListPage", phone.Screen);
            Assert.Contains("Current Location: PL, Warszawa", phone.Screen);
            Assert.Contains("Warsaw Data Centre WAW2 | Warszawa | ul. Konstruktorska 5 | 100105 | 7.23 km from you", phone.Screen);
            Assert.DoesNotContain("Steelworks Krakow", phone.Screen);
        }

        /// <summary>
        /// An empty result shows a message and no rows for both kinds of user.
        /// </summary>
        [Fact]
        public void A_search_that_finds_nothing_says_so()
        {
            var phone = Sites(Phone.ExternalUser);
            phone.Type("search 'Search site by name'", "zzz");
            Assert.Contains("label: No sites found", phone.Screen);
            Assert.DoesNotContain("row:", phone.Screen);

            phone = Sites(Phone.InternalUser);
            phone.Type("search 'Search by site name or ID'", "zzz");
            Assert.Contains("label: No sites found", phone.Screen);
            Assert.DoesNotContain("row:", phone.Screen);
        }

        /// <summary>
        /// Offline, the external list hides both search and the add button and shows the empty-list
        /// message.
        /// </summary>
        [Fact]
        public void Offline_the_sites_list_offers_neither_search_nor_adding()
        {
            var phone = Sites(Phone.ExternalUser);
            Assert.Contains("button: +", phone.Screen);
            phone.Restart(offline: true);
            phone.Tap("Sites");
            Assert.Contains("> SitesListPage", phone.Screen);
            Assert.DoesNotContain("button: +", phone.Screen);
            Assert.DoesNotContain("search", phone.Screen);
            Assert.Contains("label: You don't have any sites added", phone.Screen);

            // An internal user with no site kept for offline use gets an empty list, not a crash.
            phone = Sites(Phone.InternalUser);
            phone.Restart(offline: true);
            phone.Tap("Sites");
            Assert.Contains("> SitesListPage", phone.Screen);
            Assert.DoesNotContain("search", phone.Screen);
            Assert.DoesNotContain("[mainloop] unhandled", phone.Printed);
        }

        [Fact]
        public void Internal_search_runs_where_the_list_has_no_position_or_no_site_nearby()
        {
            try
            {
                // "0,0" makes the phone report no usable position, so the list says location is
                // unavailable.
                Environment.SetEnvironmentVariable("ALTAVEL_POSITION", "0,0");
                var phone = Sites(Phone.InternalUser);
                Assert.Contains("label: Location is unavailable", phone.Screen);
                // After the wait the first message has gone, so the label seen after the search
                // must have been shown again by the search.
                Thread.Sleep(4500); // the toast hides itself
                phone.Type("search 'Search by site name or ID'", "warsaw");
                Assert.Contains("label: Location is unavailable", phone.Screen);

                // Far from every site the list is empty, and the same search runs again after it is cleared.
                Environment.SetEnvironmentVariable("ALTAVEL_POSITION", "40.4168,-3.7038");
                phone = Sites(Phone.InternalUser);
                Assert.Contains("label: There is no site within 100 km", phone.Screen);
                phone.Type("search 'Search by site name or ID'", "warsaw");
                Assert.Contains("Warsaw Data Centre WAW2", phone.Screen);
                phone.Type("search 'Search by site name or ID'", "");
                Assert.DoesNotContain("Warsaw", phone.Screen);
                phone.Type("search 'Search by site name or ID'", "warsaw");
                Assert.Contains("Warsaw Data Centre WAW2", phone.Screen);
            }
            finally
            {
                // Resetting to null in finally gives the following tests the default position even
                // when an assertion above fails.
                Environment.SetEnvironmentVariable("ALTAVEL_POSITION", null);
            }
        }

        /// <summary>
        /// The site chooser under "Add product" must list every nearby site, here 27 added ones,
        /// and not only a first page of them.
        /// </summary>
        [Fact]
        public void Choosing_a_site_pages_through_every_nearby_site_under_the_pending_registrations()
        {
            var added = new List<JsonObject>();
            var store = _fixture.Server.Store;
            try
            {
                // The store is shared with the running server, so writes happen under its Sync
                // lock.
                lock (store.Sync)
                {
                    for (int i = 1; i <= 27; i++)
                    {
                        // The i:00 format gives names "Olkusz Site 01" to "Olkusz Site 27" and ids
                        // 199901 to 199927, and latitudes step from 50.205 to 50.335.
                        added.Add(new JsonObject { ["Name"] = $"Olkusz Site {i:00}", ["ServisId"] = $"1999{i:00}", ["Latitude"] = 50.2 + i * 0.005, ["Longitude"] = 19.6, ["IsApproved"] = true });
                        store.Section("sites").Add(added[i - 1]);
                    }
                }
                // The phone is started after the sites are added so its first load already
                // contains them.
                var phone = Phone.Start(_fixture);
                phone.SignIn(Phone.InternalUser);
                phone.Tap("Add product");
                phone.Tap("tap: Site");

                Assert.True(phone.Find("Ostrava Rolling Mill") < phone.Find("Steelworks Krakow"));
                Assert.Contains("Tarnów Chemical Plant", phone.Screen);
                Assert.All(added, site => Assert.Contains("row: " + site.Str("Name") + " |", phone.Screen));
            }
            finally
            {
                // The same objects are removed again so the other tests in the collection see the
                // store as it was.
                lock (store.Sync)
                {
                    foreach (var site in added)
                        store.Section("sites").Remove(site);
                }
            }
        }

        // ---- helpers ----

        private Phone Sites(string user)
        {
            // The helper always ends on the sites list and fails at once if signing in led
            // somewhere else.
            var phone = Phone.Start(_fixture);
            phone.SignIn(user);
            phone.Tap("Sites list");
            Assert.Contains("> SitesListPage", phone.Screen);
            return phone;
        }

        /// <summary>The site registration the server stored under that site name.</summary>
        private static JsonObject Registration(Phone phone, string siteName)
        {
            // Single fails if the server holds no registration, or more than one, under that site
            // name.
            lock (phone.Server.Store.Sync)
                return phone.Server.Store.Section("siteRegistrations").Objects().Single(r => r.Str("SiteName") == siteName);
        }

        /// <summary>A list row and the lines under it, up to the next row.</summary>
        private static string Row(Phone phone, string rowText)
        {
            var lines = phone.Screen.Split('\n');
            // FindIndex takes the first row whose text contains rowText, so a shorter rowText can
            // match a longer name.
            int start = Array.FindIndex(lines, l => l.Contains("row: " + rowText));
            Assert.True(start >= 0, $"no row '{rowText}':\n{phone.Screen}");
            // The first line is always kept (i == 0) because it is itself a row line; collection
            // stops before the next line that contains "row: ". For rows A, x, y, B and rowText A
            // the result is A, x and y.
            return string.Join("\n", lines.Skip(start).TakeWhile((l, i) => i == 0 || !l.Contains("row: ")));
        }

        private static void TapInRow(Phone phone, string rowText, string part)
        {
            // Skip(1) leaves out the row's own line, so a tap never opens the row itself; First
            // fails if no line under the row has that part.
            var line = Row(phone, rowText).Split('\n').Skip(1).First(l => l.Contains(part));
            // The number TestHelpers.NumberOf takes from the line is passed to the phone's tap
            // command.
            phone.Do("tap " + TestHelpers.NumberOf(line));
        }

        private static string[] Tabs(Phone phone)
        {
            // Only these six names count as tabs, so other two-part lines are not taken for tabs.
            var names = new[] { "Site details", "Documents", "Contracts", "Products", "Locations", "Statistics" };
            // A tab line has exactly two " | " parts with "tap: <" in the first, and the tabs come
            // back in screen order.
            return phone.Screen.Split('\n').Select(l => l.Split(" | ")).Where(p => p.Length == 2 && p[0].Contains("tap: <") && names.Contains(p[1].Trim()))
                .Select(p => p[1].Trim()).ToArray();
        }

        private static string Preferences(Phone phone, string keyStart)
        {
            // preferences.json is read fresh from the phone's data directory on each call, so it
            // reflects what was written last.
            var preferences = JsonNode.Parse(File.ReadAllText(Path.Combine(phone.DataDirectory, "preferences.json"))).AsObject();
            // The value of the first key that starts with keyStart is returned as a string, or
            // null when there is none; pending entries are JSON text, which callers search for
            // fragments.
            return preferences.FirstOrDefault(p => p.Key.StartsWith(keyStart)).Value?.GetValue<string>();
        }

        private static string Favourites(Phone phone, string list)
        {
            // The user's list is turned into JSON text under the store lock, so callers can check
            // for an id with Contains.
            lock (phone.Server.Store.Sync)
                return phone.Server.Store.FindUser(Phone.InternalUser)[list].ToJsonString();
        }
    }
}
