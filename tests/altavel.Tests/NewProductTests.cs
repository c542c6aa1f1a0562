/*
 * Drives the app through its add-product screens and checks what the text screen shows, what the
 * server's store holds, and what lands in the phone's preferences file and local SQLite database.
 * Each test starts a phone on its own empty data folder against the fixture's shared server and UI
 * loop, signs in as the external or internal user, then taps, types and answers dialogs by
 * matching screen text. The store is shared by every test in the collection, so tests find their
 * own records by serial number or installation id. The one count it compares is taken before and
 * after within a single test.
 */
using System;
using System.IO;
using System.Linq;
using Server;
using SkiaSharp;
using Xunit;

namespace altavel.Tests
{
    /// <summary>
    /// Registering a new product (external and internal, add many), drafts, QR scan and nameplate reading.
    /// </summary>
    [Collection("phone")]
    public class NewProductTests
    {
        /// <summary>
        /// Shared by every test in the "phone" collection; it holds the one server and UI loop that
        /// each new phone is started on.
        /// </summary>
        private readonly PhoneFixture _fixture;

        /// <summary>
        /// xUnit passes in the collection fixture, so all tests in this class use the same server
        /// and loop.
        /// </summary>
        public NewProductTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void A_scanned_QR_code_fills_the_serial_and_year_from_the_server()
        {
            // Signs in on a fresh phone and opens the add-product form, so the QR button below is
            // on screen.
            var phone = AddProduct(Phone.ExternalUser);
            phone.Tap("button: QR / barcode");
            Assert.Contains("> QRScannerPage", phone.Screen);

            // The serial and year asserted next match the SN and Y fields of this payload.
            phone.Do("scan " + TestHelpers.Barcode("AV1;SN=AVD5-2023-05511;CID=AVD580-12A7-4;Y=2023;M=CCU-24"));
            Assert.Contains("> NewProductPage", phone.Screen);
            Assert.Contains("label: QR found", phone.Screen);
            Assert.Equal("AVD5-2023-05511", phone.EntryAfter("label: Serial number"));
            Assert.Equal("2023", phone.EntryAfter("label: Production year"));
            // Restart clears Printed each time the app starts, so this sound line can only come
            // from this phone's run.
            Assert.Contains("[device] play ding.mp3", phone.Printed);
        }

        [Fact]
        public void A_nameplate_photo_fills_the_serial_and_a_photo_without_text_asks_to_try_again()
        {
            var phone = AddProduct(Phone.ExternalUser);
            phone.Tap("button: Scan using photo");
            // Here the picture is given before the camera page opens. In the second half it is
            // given after Take photo is tapped, so both orders end in recognition.
            phone.Do("photo " + NameplateImage("AVD8-2024-00871"));
            phone.Tap("button: Scan from photo");
            Assert.Contains("> CameraPage", phone.Screen);
            phone.Tap("button: Take photo");
            // Text recognition can finish after the screen first settles, so WaitFor refreshes the
            // screen up to six times before requiring the confirm button.
            WaitFor(phone, "button: Looks good");
            phone.Tap("button: Looks good");
            Assert.Equal("AVD8-2024-00871", phone.EntryAfter("label: Serial number"));

            // Second pass: an empty string draws no text on the plate. That must end in the
            // recognition-failed alert and leave the camera page ready for another shot.
            phone.Tap("button: Scan serial number");
            phone.Tap("button: Take photo");
            phone.Do("photo " + NameplateImage(""));
            WaitFor(phone, "dialog: alert 'Recognition failed'");
            phone.Answer("Ok");
            Assert.Contains("> CameraPage", phone.Screen);
            Assert.Contains("button: Take photo", phone.Screen);
        }

        [Fact]
        public void Offline_the_product_is_saved_as_a_draft_that_Drafts_lists_opens_and_deletes_after_asking()
        {
            // Signing in needs the server, so the phone starts online and is then restarted
            // offline on the same data folder. The sign-in carries over and Add product opens
            // straight into draft mode.
            var phone = Phone.Start(_fixture);
            phone.SignIn(Phone.ExternalUser);
            phone.Restart(offline: true);
            phone.Tap("Add product");
            Assert.Contains("label: You are offline: switched to draft mode", phone.Screen);
            // In draft mode only Save draft is offered, so the online save path cannot be reached
            // offline.
            Assert.DoesNotContain("button: Save product", phone.Screen);

            phone.Tap("button: Save draft");
            // An empty draft is refused; the next step shows that a serial number alone is enough
            // to save one.
            Assert.Contains("label: You have to fill all", phone.Screen);
            phone.TypeAfter("label: Serial number", "AVX-2025-00042");
            phone.Tap("button: Save draft");
            phone.Answer("Ok");
            Assert.Contains("> MenuPage", phone.Screen);

            // The menu command opens the side menu, where Drafts lists what was saved.
            phone.Do("menu");
            phone.Tap("row: <home_myproducts.png> | Drafts");
            phone.Tap("SN: AVX-2025-00042");
            Assert.Contains("> NewProductPage", phone.Screen);
            Assert.Equal("AVX-2025-00042", phone.EntryAfter("label: Serial number"));

            // Back returns from the reopened draft to the drafts list, where the delete icon sits.
            phone.Do("back");
            phone.Tap("tap: <delete_icon_abb.svg>");
            Assert.Contains("dialog: confirm 'Confirm': Are you sure you want to delete the draft?", phone.Screen);
            // Cancel must keep the draft, so it is still listed; only Yes deletes it.
            phone.Answer("Cancel");
            Assert.Contains("SN: AVX-2025-00042", phone.Screen);
            phone.Tap("tap: <delete_icon_abb.svg>");
            phone.Answer("Yes");
            Assert.Contains("label: No drafts saved", phone.Screen);
            // Drafts are kept in preferences.json under the phone's data folder. After deletion
            // the serial must be gone from that file, not only from the list.
            Assert.DoesNotContain("AVX-2025-00042", File.ReadAllText(Path.Combine(phone.DataDirectory, "preferences.json")));
        }

        [Fact]
        public void External_user_registers_a_product_found_by_serial_on_a_site_and_the_site_lists_it()
        {
            var phone = AddProduct(Phone.ExternalUser);
            phone.TypeAfter("label: Serial number", "AVD5-2023-05511");
            // The lookup icon searches the catalogue by the typed serial. A single hit fills the
            // description label and the production year.
            phone.Tap("tap: <ico_findfc.png>");
            Assert.Contains("label: AV-Drive 580, 5.5 kW, 400 V", phone.Screen);
            Assert.Equal("2023", phone.EntryAfter("label: Production year"));
            // Site opens the sites list; picking a site returns to the form with that site on the
            // Site row.
            phone.Tap("tap: Site");
            Assert.Contains("> SitesListPage", phone.Screen);
            phone.Tap("tap: Katowice Distribution Centre");
            Assert.Contains("> NewProductPage", phone.Screen);
            Assert.Contains("tap: Site | * | Katowice Distribution Centre", phone.Screen);
            phone.Tap("button: Save product");

            // An external registration is not final: the server answers that it waits for
            // approval.
            Assert.Contains("is waiting for approval", phone.Screen);
            phone.Answer("Ok");
            Assert.Contains("> MenuPage", phone.Screen);
            // Single requires exactly one stored product with this serial, so a second save would
            // fail here.
            var product = phone.Server.Store.Section("products").Objects().Single(x => x.Str("SerialNumber") == "AVD5-2023-05511");
            Assert.Equal("100103", product.Str("SiteId"));
            // The CID was never typed; it comes from the catalogue hit chosen by the serial
            // lookup.
            Assert.Equal("AVD580-12A7-4", product.Str("Cid"));
            // The registration is linked to the product through its InstallationId, and an
            // external user's registration is stored with status "PEN".
            var registration = phone.Server.Store.Find("productRegistrations", "InstallationID", product.Str("InstallationId"));
            Assert.Equal("PEN", registration.Str("Status"));
            Assert.Equal(Phone.ExternalUser, registration.Str("UserName"));
            // The product is also written to the app's own SQLite file under Documents in the data
            // folder, where it can be found by its CID.
            using (var db = new SQLite.SQLiteConnection(Path.Combine(phone.DataDirectory, "Documents", "App.db3")))
            {
                Assert.Contains(db.Table<altavel.Models.Sqlite.ProductSqlModel>().ToList(), x => x.CID == "AVD580-12A7-4");
            }

            // The new serial must show in the chosen site's product list, read back through the
            // app.
            phone.Tap("Sites list");
            phone.Tap("tap: Katowice Distribution Centre");
            phone.Tap("| Products");
            Assert.Contains("| AVD5-2023-05511 |", phone.Screen);
        }

        [Fact]
        public void Several_catalogue_hits_open_the_choice_and_Edit_offers_the_categories_allowed_for_registration()
        {
            var phone = AddProduct(Phone.ExternalUser);
            // This serial has several catalogue hits, so the lookup opens a choice popup instead
            // of filling the form directly.
            phone.TypeAfter("label: Serial number", "AV-2024-7731");
            phone.Tap("tap: <ico_findfc.png>");
            Assert.Contains("popup: ProductsInFCPopupPage", phone.Screen);
            phone.Tap("item: AV-UPS 500 kVA");
            Assert.Contains("label: AV-UPS 500 kVA", phone.Screen);
            Assert.Equal("2024", phone.EntryAfter("label: Production year"));

            // Edit opens the category picker. "Medium voltage switchgear" must be absent, since
            // only categories allowed for registration are offered.
            phone.Tap("tap: Edit");
            Assert.Contains("popup: ProductCategoriesPopupPage", phone.Screen);
            Assert.DoesNotContain("Medium voltage switchgear", phone.Screen);
            phone.Tap("item: Circuit breakers");
            Assert.Contains("label: Circuit breakers", phone.Screen);
        }

        [Fact]
        public void A_missing_field_or_a_production_year_outside_1000_to_this_year_is_refused()
        {
            var phone = AddProduct(Phone.ExternalUser);
            // The registration count is taken first so the end of the test can prove that no
            // refused save created one.
            int registrations = phone.Server.Store.Section("productRegistrations").Count;
            phone.TypeAfter("label: Serial number", "AVD8-2024-00871");
            // With only the serial typed, the save is refused before anything reaches the server.
            phone.Tap("button: Save product");
            Assert.Contains("label: You have to fill all", phone.Screen);

            // The lookup and a site fill every required field, so from here on only the production
            // year decides the outcome.
            phone.Tap("tap: <ico_findfc.png>");
            phone.Tap("tap: Site");
            phone.Tap("tap: Steelworks Krakow");
            // One past the current year is the smallest future year and must be refused; 999 below
            // is the largest value under 1000.
            phone.TypeAfter("label: Production year", (DateTime.Now.Year + 1).ToString());
            phone.Tap("button: Save product");
            Assert.Contains("label: Production year is invalid", phone.Screen);
            phone.TypeAfter("label: Production year", "999");
            phone.Tap("button: Save product");
            Assert.Contains("label: Production year is invalid", phone.Screen);
            // Neither refused save may add a registration on the server.
            Assert.Equal(registrations, phone.Server.Store.Section("productRegistrations").Count);
        }

        [Fact]
        public void A_product_already_on_the_site_is_refused_with_the_servers_reason_and_the_form_stays()
        {
            var phone = AddProduct(Phone.ExternalUser);
            // This serial is already registered on the site chosen below in the server's data.
            phone.TypeAfter("label: Serial number", "AVD5-2021-07702");
            phone.Tap("tap: <ico_findfc.png>");
            phone.Tap("tap: Site");
            phone.Tap("tap: Katowice Distribution Centre");
            phone.Tap("button: Save product");

            // The alert shows the server's refusal text as sent, naming the serial and site.
            Assert.Contains("dialog: alert: Product AVD5-2021-07702 is already registered on Katowice Distribution Centre", phone.Screen);
            phone.Answer("Ok");
            // After Ok the form stays open with its values, rather than returning to the menu.
            Assert.Contains("> NewProductPage", phone.Screen);
            // The refused save must not add a second product with the same serial.
            Assert.Single(phone.Server.Store.Section("products").Objects(), x => x.Str("SerialNumber") == "AVD5-2021-07702");
        }

        [Fact]
        public void Internal_user_adds_several_products_of_a_looked_up_CID_on_an_approved_site()
        {
            // The internal form addresses its fields as named entries, so Type is used instead of
            // TypeAfter.
            var phone = AddProduct(Phone.InternalUser);
            phone.Type("entry 'Serial number'", "AVD5-2025-0100");
            phone.Type("entry 'Production year'", "2025");
            // A partial CID is searched. Picking a hit fills the full CID and the product group.
            phone.Type("entry 'CID'", "AVD580");
            phone.Tap("button: Search...");
            Assert.Contains("popup: FoundProductsCidsPopupPage", phone.Screen);
            phone.Tap("item: AV-Drive 580, 11 kW, 400 V");
            Assert.Contains("entry 'CID': AVD580-25A0-4", phone.Screen);
            Assert.Contains("tap: Product groups | Drives", phone.Screen);
            phone.Tap("tap: Site");
            phone.Tap("tap: Tarnów Chemical Plant");
            // A quantity of 3 with "/" as the separator makes the base serial plus base/1 and
            // base/2, as asserted below. The popup previews the generated serials before saving.
            phone.Type("entry 'QUANTITY'", "3");
            phone.Tap("tap: Separator");
            phone.Tap("tap: /");
            phone.Tap("button: Save product");

            Assert.Contains("popup: AddManyProductsPopupPage", phone.Screen);
            Assert.Contains("entry: AVD5-2025-0100/2", phone.Screen);
            // Saving many gives two dialogs in turn, "All products added" and then "Product has
            // been saved", and each is answered.
            phone.Tap("button: Save products");
            Assert.Contains("dialog: alert 'Success': All products added", phone.Screen);
            phone.Answer("Ok");
            Assert.Contains("Product has been saved", phone.Screen);
            phone.Answer("Ok");
            Assert.Contains("> MenuPage", phone.Screen);

            // StartsWith collects the base serial and both suffixed ones. Sorting puts the shorter
            // base first, so the order matches the expected array.
            var added = phone.Server.Store.Section("products").Objects().Where(x => x.Str("SerialNumber").StartsWith("AVD5-2025-0100")).ToList();
            Assert.Equal(new[] { "AVD5-2025-0100", "AVD5-2025-0100/1", "AVD5-2025-0100/2" }, added.Select(x => x.Str("SerialNumber")).OrderBy(x => x));
            Assert.All(added, x => Assert.Equal("100104", x.Str("SiteId")));
            Assert.All(added, x => Assert.Equal("AVD580-25A0-4", x.Str("Cid")));
            // The registration is found by the base serial. On this site an internal user's
            // registration is stored as "APR", not "PEN".
            var registration = phone.Server.Store.Find("productRegistrations", "SerialNumber", "AVD5-2025-0100");
            Assert.Equal("APR", registration.Str("Status"));
        }

        [Fact]
        public void Internal_user_registers_a_QR_scanned_product_together_with_a_pending_site()
        {
            var phone = AddProduct(Phone.InternalUser);
            phone.Tap("button: QR / barcode");
            // For the internal form the same QR payload also fills the CID entry, as the third
            // assertion shows.
            phone.Do("scan " + TestHelpers.Barcode("AV1;SN=AVU-2021-00158;CID=AVU-500K;Y=2021;M=UPS-CTRL"));
            Assert.Contains("entry 'Serial number': AVU-2021-00158", phone.Screen);
            Assert.Contains("entry 'Production year': 2021", phone.Screen);
            Assert.Contains("entry 'CID': AVU-500K", phone.Screen);
            phone.Tap("tap: Site");
            // Typing in the search box filters the sites list so the wanted site can be tapped.
            phone.Type("search 'Search by site name or ID'", "ostrava");
            phone.Tap("tap: Ostrava Rolling Mill");
            phone.Tap("button: Save product");

            // Even an internal user's registration waits for approval on this site.
            Assert.Contains("on Ostrava Rolling Mill is waiting for approval", phone.Screen);
            phone.Answer("Ok");
            Assert.Contains("> MenuPage", phone.Screen);
            // Single requires exactly one product with both this serial and this site id.
            var product = phone.Server.Store.Section("products").Objects().Single(x => x.Str("SerialNumber") == "AVU-2021-00158" && x.Str("SiteId") == "100106");
            Assert.Equal("AVU-500K", product.Str("Cid"));
            Assert.Equal("PEN", phone.Server.Store.Find("productRegistrations", "InstallationID", product.Str("InstallationId")).Str("Status"));
        }

        [Fact]
        public void Internal_user_adds_a_product_of_a_group_and_category_from_the_site_details()
        {
            // Starting from a site's product list presets the Site row, so no site is picked
            // later.
            var phone = Phone.Start(_fixture);
            phone.SignIn(Phone.InternalUser);
            phone.Tap("Sites list");
            phone.Tap("tap: Tarnów Chemical Plant");
            phone.Tap("| Products");
            phone.Tap("button: +");
            Assert.Contains("tap: Site | Tarnów Chemical Plant", phone.Screen);
            phone.Type("entry 'Serial number'", "AVB-2025-0007");
            phone.Type("entry 'Production year'", "2025");

            // Category before a product group only asks to choose a group first.
            phone.Tap("tap: Category");
            Assert.Contains("label: Choose product group", phone.Screen);
            phone.Tap("tap: Product groups");
            phone.Tap("item: Switchgear");
            phone.Tap("tap: Category");
            // Once Switchgear is chosen, the categories are limited to that group, so the drives
            // category is absent.
            Assert.DoesNotContain("Low voltage AC drives", phone.Screen);
            phone.Tap("item: Circuit breakers");
            phone.Tap("tap: Status");
            Assert.Contains("popup: SelectListSearchPopupPage", phone.Screen);
            phone.Tap("item: Standby");
            phone.Tap("button: Save product");

            Assert.Contains("Product has been saved", phone.Screen);
            phone.Answer("Ok");
            // Saving from site details returns there, not to the menu.
            Assert.Contains("> SiteDetailsPage", phone.Screen);
            var product = phone.Server.Store.Section("products").Objects().Single(x => x.Str("SerialNumber") == "AVB-2025-0007");
            // The store keeps codes, not the labels picked on screen: the site id, category, group
            // and status codes asserted here.
            Assert.Equal(("100104", "CB", "SWG", "IS_SBY"), (product.Str("SiteId"), product.Str("CategoryCode"), product.Str("ProductGroup"), product.Str("Status")));
            Assert.Equal("APR", phone.Server.Store.Find("productRegistrations", "InstallationID", product.Str("InstallationId")).Str("Status"));
        }

        [Fact]
        public void Internal_drafts_are_saved_offline_and_reopen_in_the_internal_screen()
        {
            // Same online-then-offline restart as the external draft test, here for the internal
            // user.
            var phone = Phone.Start(_fixture);
            phone.SignIn(Phone.InternalUser);
            phone.Restart(offline: true);
            phone.Tap("Add product");
            Assert.Contains("label: You are offline: switched to draft mode", phone.Screen);
            phone.Type("entry 'Serial number'", "AVX-2025-00077");
            phone.Tap("button: Save draft");
            phone.Answer("Ok");

            phone.Do("menu");
            phone.Tap("row: <home_myproducts.png> | Drafts");
            // Internal drafts open in the internal drafts page and reopen in the internal form,
            // not the external ones.
            Assert.Contains("> DraftsInternalPage", phone.Screen);
            phone.Tap("SN: AVX-2025-00077");
            Assert.Contains("> NewProductInternalPage", phone.Screen);
            Assert.Contains("entry 'Serial number': AVX-2025-00077", phone.Screen);
        }

        // ---- helpers ----

        private Phone AddProduct(string user)
        {
            // Each call gets a new data folder, so no sign-in, draft or preference carries over
            // between tests.
            var phone = Phone.Start(_fixture);
            phone.SignIn(user);
            phone.Tap("Add product");
            return phone;
        }

        /// <summary>OCR can take longer than one screen settle on a busy machine.</summary>
        private static void WaitFor(Phone phone, string text)
        {
            // Each empty command refreshes Screen. After six tries without the text, the assertion
            // below fails with the last screen.
            for (int i = 0; i < 6 && !phone.Screen.Contains(text); i++)
            {
                phone.Do("");
            }
            Assert.Contains(text, phone.Screen);
        }

        /// <summary>A portrait photo of a plate with one line of text in its middle (none when empty).</summary>
        private static string NameplateImage(string text)
        {
            // A 600 by 700 portrait canvas; 48-point text with its baseline at y=360 sits near the
            // vertical middle (700/2 = 350), starting at x=90.
            using var bitmap = new SKBitmap(600, 700);
            using (var canvas = new SKCanvas(bitmap))
            using (var paint = new SKPaint { Color = SKColors.Black, TextSize = 48, IsAntialias = true })
            {
                // Fills the bitmap white before drawing, so the only dark pixels are the text, or
                // none when the text is empty.
                canvas.Clear(SKColors.White);
                canvas.DrawText(text, 90, 360, paint);
            }
            // Returns the string that the photo command takes to load this picture.
            return TestHelpers.SavePng(bitmap);
        }
    }
}
