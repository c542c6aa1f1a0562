/*
 * Drives the product-issue screens through the Phone helper and checks what the app shows, prints
 * and sends against the fixture server's Store. Tests sign in seed users directly with SignedIn,
 * so StoredIssue finds the issues they report by their description text, which each test keeps
 * distinct. Scans are fed as images that TestHelpers.Barcode makes from QR strings, and
 * attachments as a PNG that Image draws. OpenProductFromReport reaches product details through the
 * report search, and Store reads happen inside its Sync lock.
 */
using System;
using System.Linq;
using System.Text.Json.Nodes;
using Server;
using SkiaSharp;
using Xunit;

namespace altavel.Tests
{
    /// <summary>
    /// Reporting a product issue, issue details, checking a product's known problems.
    /// </summary>
    [Collection("phone")]
    public class IssueTests
    {
        /// <summary>
        /// QR payloads for the scan tests; the SN= field is the serial the app then offers to pick.
        /// </summary>
        private const string Fan1Qr = "AV1;SN=AVD8-2019-00417;CID=AVD880-045A-3;Y=2019;M=ZCU-14";
        private const string PumpQr = "AV1;SN=AVD5-2022-03391;CID=AVD580-25A0-4;Y=2022;M=CCU-24";

        private readonly PhoneFixture _fixture;

        public IssueTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void External_user_reports_an_issue_with_a_file_and_finds_it_on_the_products_tab()
        {
            var phone = SignedIn(Phone.ExternalUser);
            phone.Tap("Report product");
            phone.Tap("button: Search...");
            // A search with no serial is refused with a label before any popup.
            Assert.Contains("label: Please provide serial number", phone.Screen);

            phone.Type("entry 'Serial number'", "AVD8-2019-00417");
            phone.Tap("button: Search...");
            // A found serial opens a popup listing the match; picking it shows the product's site.
            Assert.Contains("popup: FoundProductBySerialExternalPopupPage", phone.Screen);
            phone.Tap("S/N: AVD8-2019-00417");
            Assert.Contains("label: Site name: Steelworks Krakow", phone.Screen);

            phone.Tap("button: Send");
            // Send with an empty description is refused.
            Assert.Contains("label: Description empty", phone.Screen);
            phone.Type("editor 'Description *'", "Fan 1 drive stops after 10 minutes");
            phone.Tap("button: ADD ATTACHMENT");
            // The photo command hands the app the PNG drawn by Image, as if it were picked on the
            // device.
            phone.Do("photo " + Image("fan1.png"));
            phone.Tap("button: Send");
            Assert.Contains("alert: Issue reported with the file", phone.Screen);

            // The stored issue links to installation 700101, to the reporting user and to a
            // document named fan1.png owned by the issue.
            var issue = StoredIssue("Fan 1 drive stops after 10 minutes");
            Assert.Equal("700101", issue.Str("InstallationId"));
            Assert.Equal(Phone.ExternalUser, issue.Str("UserEmail"));
            Assert.Equal("fan1.png", Attachment(issue.Str("Id"))?.Str("Name"));

            phone.Answer("Ok");
            // The new issue is then found on the product's Reported Issues tab.
            OpenProductFromReport(phone, "AVD8-2019-00417");
            phone.Tap("Reported Issues");
            phone.Tap("Fan 1 drive stops after 10 minutes");
            Assert.Contains("> IssueDetailsPage", phone.Screen);
            Assert.Contains("fan1.png", phone.Screen);
        }

        [Fact]
        public void A_serial_nothing_matches_offers_the_customer_center_then_to_register_the_product()
        {
            var phone = SignedIn(Phone.ExternalUser);
            phone.Tap("Report product");
            // The padded, spaced serial ' AVX 99 ' is searched, and the new product form later
            // shows it as AVX99, trimmed and without spaces.
            phone.Type("entry 'Serial number'", " AVX 99 ");
            phone.Tap("button: Search...");
            Assert.Contains("confirm: Installation not found. Do you want to register it?", phone.Screen);
            // Declining registration leads to the customer center question, and Yes prints the
            // browser line.
            phone.Answer("No");
            Assert.Contains("confirm: Do you want to open the customer center?", phone.Screen);
            phone.Answer("Yes");
            Assert.Contains("[device] Browser https://support.example/contact-us/Customer-Connect-Center", phone.Printed);

            // Searching again and answering Yes to registration opens the new product form
            // instead.
            phone.Tap("button: Search...");
            phone.Answer("Yes");
            Assert.Contains("> NewProductPage", phone.Screen);
            Assert.Contains("entry: AVX99", phone.Screen);
        }

        [Fact]
        public void Internal_user_reports_with_the_flags_and_switches_to_the_recommended_service_form()
        {
            var phone = SignedIn(Phone.InternalUser);
            phone.Tap("Report product");
            phone.Type("entry 'Serial number'", "AVS-2017-0042");
            phone.Tap("button: Search...");
            phone.Tap("S/N: AVS-2017-0042");
            phone.Type("editor 'Description *'", "Busbar joint hot spot on feeder 2");
            // Both switches are turned on; they are stored as IsExternallyVisible and IsForCase.
            Toggle(phone, "label: Externally visible");
            Toggle(phone, "label: Send to SalesForce");
            phone.Tap("button: Send");
            Assert.Contains("confirm: Issue added. Do you want to add a recommended service?", phone.Screen);

            var issue = StoredIssue("Busbar joint hot spot on feeder 2");
            Assert.Equal("700103", issue.Str("InstallationId"));
            Assert.True(issue.Bool("IsExternallyVisible"));
            Assert.True(issue.Bool("IsForCase"));
            // Sending also posts a notification to the server's issue endpoint, which answers 200.
            Assert.Contains("POST https://myib.example/stage/myIB/api/Notification/issue -> 200", phone.ServerLog);

            // Yes to a recommended service reopens the report form in its service variant, with
            // the description cleared.
            phone.Answer("Yes");
            Assert.Contains("> ReportProductIssueInternalPage", phone.Screen);
            Assert.Contains("label: Service type", phone.Screen);
            Assert.DoesNotContain("editor 'Description *': Busbar", phone.Screen);
        }

        [Fact]
        public void Internal_user_without_the_right_to_set_external_visibility_is_refused()
        {
            // This seed user lacks the external visibility right: the SalesForce switch is hidden,
            // and turning on Externally visible gets the report refused.
            var phone = SignedIn("piotr.zielinski@vendor.example");
            phone.Tap("Report product");
            phone.Type("entry 'Serial number'", "AVS-2017-0042");
            phone.Tap("button: Search...");
            phone.Tap("S/N: AVS-2017-0042");
            Assert.DoesNotContain("Send to SalesForce", phone.Screen);

            phone.Type("editor 'Description *'", "Feeder 2 interlock sticks");
            Toggle(phone, "label: Externally visible");
            phone.Tap("button: Send");
            Assert.Contains("alert: You do not have the right to set external visibility", phone.Screen);
            // required: false lets StoredIssue return null, which shows that nothing was stored.
            Assert.Null(StoredIssue("Feeder 2 interlock sticks", required: false));
        }

        [Fact]
        public void External_user_without_the_upload_right_gets_no_attachment_and_offline_the_report_is_refused()
        {
            // This seed user lacks the upload right, so the form offers Send but no attachment
            // button.
            var phone = SignedIn("tom.baker@watertech.example");
            phone.Tap("Report product");
            phone.Type("entry 'Serial number'", "AVD5-2022-03391");
            phone.Tap("button: Search...");
            phone.Tap("S/N: AVD5-2022-03391");
            Assert.Contains("button: Send", phone.Screen);
            Assert.DoesNotContain("ADD ATTACHMENT", phone.Screen);

            // Offline, Report product does not open, and the menu shows an online-only label.
            phone.Restart(offline: true);
            phone.Tap("Report product");
            Assert.Contains("> MenuPage", phone.Screen);
            Assert.Contains("label: Online mode only", phone.Screen);
        }

        [Fact]
        public void The_serial_comes_from_a_QR_image_with_its_known_problems_and_they_go_with_the_report()
        {
            var phone = SignedIn(Phone.ExternalUser);
            phone.Tap("Report product");
            phone.Tap("button: QR / barcode");
            // The scan fills the serial entry and shows the code's known problem on the form.
            phone.Do("scan " + TestHelpers.Barcode(Fan1Qr));
            phone.Tap("S/N: AVD8-2019-00417");
            Assert.Contains("entry 'Serial number': AVD8-2019-00417", phone.Screen);
            Assert.Contains("label: Cooling fan running hours above 40000", phone.Screen);

            phone.Type("editor 'Description *'", "Fan noise after the scan");
            phone.Tap("button: Send");
            Assert.Contains("alert: Issue reported", phone.Screen);
            var issue = StoredIssue("Fan noise after the scan");
            // The raw QR text and its warnings are stored with the issue.
            Assert.Equal(Fan1Qr, issue.Str("QrCodeRaw"));
            Assert.Contains("Cooling fan running hours above 40000", issue["QrCodeWarnings"].Strings());
        }

        [Fact]
        public void An_issue_opened_from_the_tab_shows_its_messages_and_its_attachment_opens()
        {
            var phone = SignedIn(Phone.ExternalUser);
            OpenProductFromReport(phone, "AVD8-2019-00417");
            phone.Tap("Reported Issues");
            phone.Tap("Drive panel shows fan vibration alarm A2B1");
            // The seeded issue shows its number and both of its messages.
            Assert.Contains("label: 9001", phone.Screen);
            Assert.Contains("label: Issue registered, case 00412877 opened.", phone.Screen);
            Assert.Contains("label: Engineer visit planned for 2025-02-10.", phone.Screen);

            // Opening the attachment asks first; after Yes, the printed line shows the file saved
            // without the spaces of its name, so 'Drive panel photo.png' becomes
            // Drivepanelphoto.png.
            phone.Tap("Drive panel photo.png");
            phone.Answer("Yes");
            Assert.Matches(@"\[android\] open \S+/Drivepanelphoto\.png as image/png", phone.Printed);
        }

        [Fact]
        public void Known_problems_of_a_QR_code_are_listed_and_copied_and_a_code_without_any_says_so()
        {
            var phone = SignedIn(Phone.ExternalUser);
            phone.Do("menu");
            phone.Tap("Check issues");
            phone.Tap("button: QR / barcode");
            phone.Do("scan " + TestHelpers.Barcode(PumpQr));
            // The pump code has one error and one warning.
            Assert.Contains("label: F0042 overcurrent recorded 14 times", phone.Screen);
            Assert.Contains("label: Firmware 2.14 has a known start-up issue", phone.Screen);

            phone.Tap("button: Copy all");
            // Copy all joins them into one clipboard line: errors first, each list after its
            // heading.
            Assert.Contains("[device] Clipboard ERRORS: F0042 overcurrent recorded 14 times WARNINGS: Firmware 2.14 has a known start-up issue", phone.Printed);

            phone.Tap("button: QR / barcode");
            // A code with no known problems says so, and both the previous list and Copy all
            // disappear.
            phone.Do("scan " + TestHelpers.Barcode("AV1;SN=AVD5-2021-07702;CID=AVD580-12A7-4;Y=2021;M=CCU-24"));
            Assert.Contains("label: Issues not found.", phone.Screen);
            Assert.DoesNotContain("F0042", phone.Screen);
            Assert.DoesNotContain("Copy all", phone.Screen);
        }

        // ---- helpers ----

        private Phone SignedIn(string email)
        {
            var phone = Phone.Start(_fixture);
            phone.SignIn(email);
            Assert.Contains("> MenuPage", phone.Screen);
            return phone;
        }

        /// <summary>Taps the switch shown just before its label.</summary>
        private static void Toggle(Phone phone, string label)
        {
            // The switch is the item numbered one below the number Find gives for its label.
            phone.Do("tap " + (phone.Find(label) - 1));
        }

        private static void OpenProductFromReport(Phone phone, string serial)
        {
            phone.Tap("Report product");
            phone.Type("entry 'Serial number'", serial);
            phone.Tap("button: Search...");
            phone.Tap("S/N: " + serial);
            phone.Tap("button: More details");
            Assert.Contains("> ProductDetailsPage", phone.Screen);
        }

        private JsonObject StoredIssue(string text, bool required = true)
        {
            JsonObject issue;
            lock (_fixture.Server.Store.Sync)
            {
                // Matches the Issue field against the description text; the object Copy returns is
                // read under the lock and held.
                issue = _fixture.Server.Store.Find("issues", "Issue", text)?.Copy();
            }
            // With required set, a missing issue fails here, naming its text.
            Assert.True(issue != null || !required, "no issue '" + text + "' stored");
            return issue;
        }

        private JsonObject Attachment(string issueId)
        {
            lock (_fixture.Server.Store.Sync)
            {
                // The attachment is the first document whose owner is an InstallationIssue with
                // this issue's Id, or null when none is stored.
                return _fixture.Server.Store.Section("documents").Objects()
                    .FirstOrDefault(d => d.Str("OwnerType") == "InstallationIssue" && d.Str("OwnerId") == issueId)?.Copy();
            }
        }

        /// <summary>A small picture to attach.</summary>
        private static string Image(string name)
        {
            // A 40 by 30 bitmap filled with one colour is enough to attach; the string SavePng
            // returns goes into the photo command.
            using var bitmap = new SKBitmap(40, 30);
            bitmap.Erase(SKColors.SteelBlue);
            return TestHelpers.SavePng(bitmap, name);
        }
    }
}
