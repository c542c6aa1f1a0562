/*
 * Opens existing products from the shared test data and checks the product screen's tabs, edits,
 * location, comments and sub-products against the server's store. Open signs a user into a fresh
 * phone and navigates through TestHelpers.OpenProduct to one product on one site by installation
 * id. Stored reads one field of that product straight from the store, so assertions compare what
 * the screen shows with what the server saved. Some tests reopen the product on a new phone to
 * show that values persist. One test sets the shared StandIn.Offline flag and resets it in
 * finally.
 */
using System.Linq;
using Server;
using Xamarin.Essentials;
using Xunit;

namespace altavel.Tests
{
    /// <summary>
    /// Product details, edits, comments, sub-products.
    /// </summary>
    [Collection("phone")]
    public class ProductTests
    {
        /// <summary>
        /// Site names as they appear in the sites list, used by Open to reach a product.
        /// </summary>
        private const string Steelworks = "Steelworks Krakow";
        private const string Tarnow = "Tarnów Chemical Plant";

        private readonly PhoneFixture _fixture;

        public ProductTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Each call returns a new phone, so reopening a product shows what the server returns, not
        /// what a page kept in memory.
        /// </summary>
        private Phone Open(string user, string site, string installationId) => TestHelpers.OpenProduct(_fixture, user, site, installationId);

        /// <summary>
        /// Reads a field from the store's copy of the product, bypassing the app.
        /// </summary>
        private string Stored(string installationId, string field) => _fixture.Server.Store.FindProduct(installationId).Str(field);

        [Fact]
        public void Internal_user_sees_every_tab_with_the_store_values_and_opens_the_library()
        {
            var phone = Open(Phone.InternalUser, Steelworks, "700103");

            // An internal user sees six tabs, Comments included.
            foreach (var tab in new[] { "Product details", "Comments", "Recommended services list", "Service events list", "Documents", "Reported Issues" })
                Assert.Contains("| " + tab, phone.Screen);
            Assert.Contains("label: AV-Switch ZS 12 kV switchgear line", phone.Screen);
            Assert.Contains("label: Medium voltage switchgear", phone.Screen);
            Assert.Contains("tap: Customer tag | SWG-1", phone.Screen);
            Assert.Contains("label: 50.0852, 20.0915", phone.Screen);

            phone.Tap("| Comments");
            Assert.Contains("Interlock key for feeder 2 kept in the substation cabinet. | <abb_calendar_32.svg> | 2023-11-07", phone.Screen);
            phone.Tap("| Documents");
            Assert.Contains("AV-Switch ZS operation manual.pdf", phone.Screen);
            // The library link opens no page here: the device prints a Browser line with the URL,
            // and that line is checked in Printed.
            phone.Tap("tap: Open DRAVEVIO Library documents");
            Assert.Contains("[device] Browser https://library.example/public/product/AVS-ZS1-12", phone.Printed);
        }

        [Fact]
        public void External_user_sees_the_external_tabs_with_the_store_values()
        {
            var phone = Open(Phone.ExternalUser, Steelworks, "700101");

            foreach (var tab in new[] { "Product details", "Recommended services list", "Service events list", "Documents", "Reported Issues" })
                Assert.Contains("| " + tab, phone.Screen);
            // External users get the same tabs except Comments.
            Assert.DoesNotContain("| Comments", phone.Screen);
            Assert.Contains("label: AVD8-2019-00417", phone.Screen);
            // The status value is the element right after the Status label. If Find returns 12 for
            // the label, the screen must contain "[13] label: Running".
            Assert.Contains($"[{phone.Find("label: Status") + 1}] label: Running", phone.Screen);
            Assert.Contains("label: Steelworks Krakow", phone.Screen);
            Assert.Contains("label: 31-752 Kraków, Poland", phone.Screen);

            phone.Tap("| Documents");
            Assert.Contains("AV-Drive 880 hardware manual.pdf", phone.Screen);
            Assert.Contains("Declaration of conformity.pdf", phone.Screen);
        }

        [Fact]
        public void Status_date_tag_and_description_are_stored_and_shown_after_reopening()
        {
            var phone = Open(Phone.InternalUser, Tarnow, "700402");

            // Status, date, tag and description are changed in turn on one open page, and each is
            // saved before the next.
            phone.Tap("tap: Status | Planned");
            phone.Tap("item: Shutdown");
            Assert.Contains("tap: Status | Shutdown", phone.Screen);
            phone.Tap("tap: Manufacturing date | 2025-01-20");
            phone.Type("date:", "2024-12-31");
            phone.Tap("button: Save");
            phone.Tap("tap: Customer tag | K-4");
            phone.Type("editor:", "K-4-NEW");
            phone.Tap("button: Save");
            Assert.Contains("label: Customer tag has been changed", phone.Screen);
            phone.Tap("tap: Description | Planned drive for compressor K-4");
            phone.Type("editor:", "Drive for compressor K-4, delivered");
            phone.Tap("button: Save");

            // The store keeps the status code "IS_SHT" while the screen shows "Shutdown".
            Assert.Equal("IS_SHT", Stored("700402", "Status"));
            Assert.Equal("2024-12-31", Stored("700402", "ManufacturingDate"));
            Assert.Equal("K-4-NEW", Stored("700402", "CustomerTag"));
            // Reopening on a new phone shows that all four values came back from the server.
            phone = Open(Phone.InternalUser, Tarnow, "700402");
            Assert.Contains("tap: Status | Shutdown", phone.Screen);
            Assert.Contains("tap: Manufacturing date | 2024-12-31", phone.Screen);
            Assert.Contains("tap: Customer tag | K-4-NEW", phone.Screen);
            Assert.Contains("tap: Description | Drive for compressor K-4, delivered", phone.Screen);
        }

        [Fact]
        public void Location_is_set_from_the_map_and_cleared_and_technical_details_show()
        {
            var phone = Open(Phone.InternalUser, "Wieliczka Water Treatment Plant", "700202");
            Assert.Contains("label: No coordinates added", phone.Screen);

            phone.Tap("button: Add coordinates");
            // The map command places the point. The two answers then pass the confirm dialogs that
            // follow Save.
            phone.Type("map:", "49.99,20.07");
            phone.Tap("button: Save");
            phone.Answer("Correct");
            phone.Answer("Change");
            Assert.NotNull(Stored("700202", "Latitude"));
            // The label must show the stored latitude and longitude exactly, whatever precision
            // the app saved.
            Assert.Contains($"label: {Stored("700202", "Latitude")}, {Stored("700202", "Longitude")}", phone.Screen);

            phone.Tap("button: Clear coordinates");
            phone.Answer("Clear");
            Assert.Contains("label: No coordinates added", phone.Screen);
            // Clearing removes the field from the stored product, which the null check confirms.
            Assert.Null(_fixture.Server.Store.FindProduct("700202")["Latitude"]);

            phone = Open(Phone.InternalUser, Tarnow, "700401");
            phone.Tap("button: Technical details");
            Assert.Contains("popup: TechnicalDetailsPopupPage", phone.Screen);
            Assert.Contains("row: Rated power | 90 | kW", phone.Screen);
            // Tapping the popup background closes it, leaving no popup on screen.
            phone.Tap("background (tap closes the popup)");
            Assert.DoesNotContain("popup:", phone.Screen);
        }

        [Fact]
        public void A_comment_is_refused_empty_then_added_and_listed()
        {
            var phone = Open(Phone.InternalUser, Steelworks, "700102");
            phone.Tap("| Comments");
            Assert.Contains("label: No comments found", phone.Screen);

            phone.Tap("button: +");
            // An empty comment is refused with an alert before anything is sent.
            phone.Tap("button: Add");
            Assert.Contains("dialog: alert: Comment is empty", phone.Screen);
            phone.Answer("Ok");
            // The ampersand checks that the text is stored and shown unchanged.
            phone.Type("editor:", "Motor bearings greased & checked");
            phone.Tap("button: Add");

            Assert.Contains("row: <abb_comment_32.svg> | Motor bearings greased & checked", phone.Screen);
            Assert.Contains("| Anna Nowak", phone.Screen);
            // Last takes the most recently appended comment in the store's comments section.
            var stored = _fixture.Server.Store.Section("comments").Objects().Last();
            Assert.Equal(("700102", "Motor bearings greased & checked", Phone.InternalUser),
                (stored.Str("InstallationId"), stored.Str("Description"), stored.Str("CreatorEmail")));
        }

        [Fact]
        public void Sub_products_walk_down_and_back_and_a_child_is_added()
        {
            var phone = Open(Phone.InternalUser, Steelworks, "700103");
            phone.Tap("button: Subproducts list");
            // Opening a child shows a ROOT crumb for the top product and lists the child's own
            // children.
            phone.Tap("row: AV-Breaker VD 12 kV 1250 A | AVB-VD-12-1250 | AVB-2017-5521");
            Assert.Contains("tap: ROOT | AV-Switch ZS 12 kV switchgear line | AVS-ZS1-12", phone.Screen);
            Assert.Contains("row: AV-Relay 615 feeder protection | AVR-615-F | AVR-2017-3307", phone.Screen);
            // Tapping ROOT goes back to the top level, where the sibling breaker is listed and the
            // grandchild relay is not.
            phone.Tap("tap: ROOT | AV-Switch ZS 12 kV switchgear line | AVS-ZS1-12");
            Assert.Contains("AVB-2017-5522", phone.Screen);
            Assert.DoesNotContain("AVR-2017-3307", phone.Screen);

            phone = Open(Phone.InternalUser, "Warsaw Data Centre WAW2", "700501");
            phone.Tap("button: Subproducts list");
            Assert.Contains("label: No sub-products added", phone.Screen);
            phone.Tap("tap: <dravevio_plus_32.svg>");
            // A CID alone is refused; a serial in the second entry completes the form.
            phone.Type("entry: ", "AVR-615-F");
            phone.Tap("button: Add product");
            Assert.Contains("dialog: alert: You have to fill all", phone.Screen);
            phone.Answer("Ok");
            phone.Type("entry: ", "AVR-2026-0001");
            phone.Tap("button: Add product");

            Assert.Contains("> SubProductsListPage", phone.Screen);
            Assert.Contains("row: AV-Relay 615 feeder protection | AVR-615-F | AVR-2026-0001", phone.Screen);
            var child = _fixture.Server.Store.Find("products", "SerialNumber", "AVR-2026-0001");
            // A child added to a top-level product gets it as both parent and top, and inherits
            // its site.
            Assert.Equal(("700501", "700501", "100105"), (child.Str("ParentInstallationId"), child.Str("TopInstallationId"), child.Str("SiteId")));
        }

        [Fact]
        public void Edits_refuse_empty_or_too_long_text_and_need_the_network()
        {
            var phone = Open(Phone.InternalUser, Tarnow, "700401");
            phone.Tap("tap: Customer tag | K-3-M");
            // An empty tag disables Save instead of raising an alert.
            phone.Type("editor:", "");
            Assert.Contains("button: Save (disabled)", phone.Screen);
            phone.Tap("tap: <dravevio_close_32.svg>");

            phone.Tap("tap: Description | Air compressor K-3 motor");
            // A 250-character description is refused with the alert quoted below, and closing the
            // editor leaves the stored description unchanged.
            phone.Type("editor:", new string('d', 250));
            phone.Tap("button: Save");
            Assert.Contains("dialog: alert: Text is too long. Maximum length: 250", phone.Screen);
            phone.Answer("Ok");
            phone.Tap("tap: <dravevio_close_32.svg>");
            Assert.Equal("Air compressor K-3 motor", Stored("700401", "Description"));

            // StandIn.Offline is global to every phone on the shared fixture, so finally resets it
            // even when an assertion fails.
            StandIn.Offline = true;
            try
            {
                phone.Tap("tap: Status | Running");
                // Offline, tapping Status shows a connection warning instead of opening the status
                // picker.
                Assert.Contains("label: Check your internet connection", phone.Screen);
                Assert.DoesNotContain("popup:", phone.Screen);
            }
            finally
            {
                StandIn.Offline = false;
            }
        }

        [Fact]
        public void Site_privileges_decide_the_external_add_buttons()
        {
            // With the privilege the "+" shows: ServiceTests adds an RS through it on 700101.
            var phone = Open(Phone.ExternalUser, "Katowice Distribution Centre", "700301");
            // On this site the external user lacks the privilege, so neither list shows a "+"
            // button.
            phone.Tap("| Recommended services list");
            Assert.DoesNotContain("button: +", phone.Screen);
            phone.Tap("| Service events list");
            Assert.DoesNotContain("button: +", phone.Screen);
        }
    }
}
