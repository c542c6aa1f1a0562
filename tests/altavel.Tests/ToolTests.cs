/*
 * Drives a simulated phone through the Special tools screens and the feedback drawer, then checks
 * what the server stored as JSON. Each test starts a fresh phone from the shared fixture and signs
 * in. It moves around by tapping visible text and asserts on the text dump of the current screen.
 * The helpers bring the phone to a starting page, open the scanner, fill in a part, and copy
 * stored records under the store's lock. Belonging to the "phone" collection keeps these tests
 * from running in parallel with other tests in that collection.
 */
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Server;
using Xunit;
using ZXing;

namespace altavel.Tests
{
    /// <summary>Special tools and feedback.</summary>
    [Collection("phone")]
    public class ToolTests
    {
        /// <summary>
        /// Well-formed tool payloads. Their SN, CAT and TYPE values reappear below in list rows,
        /// details labels and the stored SpecialTool objects.
        /// </summary>
        private const string TorqueWrench = "AVTOOL;SN=ST-0042;CAT=TORQUE-WRENCH;TYPE=TW-200;Y=2022";
        private const string HydraulicPress = "AVTOOL;SN=ST-0107;CAT=HYDRAULIC-PRESS;TYPE=HP-100;Y=2020";

        /// <summary>
        /// Shared across the collection, so the server store keeps records from earlier tests.
        /// </summary>
        private readonly PhoneFixture _fixture;

        public ToolTests(PhoneFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void A_scanned_tool_is_listed_its_details_show_and_a_defect_is_stored_with_the_remaining_part()
        {
            var phone = SpecialTools();
            Scan(phone, TestHelpers.Barcode(TorqueWrench));
            // A list row shows category, type and serial number, in that order.
            Assert.Contains("row: <specialtools.png> | TORQUE-WRENCH | TW-200 | <ico_smallsn.png> | ST-0042", phone.Screen);

            phone.Tap("ST-0042");
            Assert.Contains("> SpecialToolDetailsPage", phone.Screen);
            // Every screen line carries a bracketed element index that can vary, so \d+ matches
            // it. The pattern also requires the three label pairs to be consecutive and in this
            // order.
            Assert.Matches(@"label: Serial number\n\[\d+\] label: ST-0042\n\[\d+\] label: Type\n\[\d+\] label: TW-200\n\[\d+\] label: Category\n\[\d+\] label: TORQUE-WRENCH", phone.Screen);

            phone.Tap("button: Next");
            phone.Type("editor:", "Ratchet slips under load");
            // The Defect choice sets the report Kind, which is checked as "Defect" below.
            phone.Tap("button: Defect");
            phone.Tap("button: Next");
            Assert.Contains("> DefectedPartsPage", phone.Screen);
            AddPart(phone, "Ratchet pawl", "TW-200-17", "2");
            AddPart(phone, "Spring", "TW-200-22", "1");
            Assert.Contains("Ratchet pawl", phone.Screen);
            // Taps the element whose index is one past the one Find returns for "Ratchet pawl".
            // Answering Yes removes that part, so only the Spring part should reach the stored
            // report.
            phone.Do("tap " + (phone.Find("Ratchet pawl") + 1));
            phone.Answer("Yes");
            Assert.DoesNotContain("Ratchet pawl", phone.Screen);

            phone.Tap("button: Send");
            Assert.Contains("> ReportSummaryPage", phone.Screen);
            Assert.Contains("label: Report queued", phone.Screen);
            // Last with a content filter is needed because the shared store may already hold
            // reports from other tests or runs.
            var report = Reports(phone).Last(r => r.Str("Content") == "Ratchet slips under load");
            Assert.Equal("Defect", report.Str("Kind"));
            Assert.Equal(Phone.InternalUser, report.Str("ReportedBy"));
            Assert.Equal("ST-0042", report["SpecialTool"].Str("SerialNumber"));
            Assert.Equal("Nowak", report["User"].Str("Surname"));
            // Single proves that the part deleted before sending was not included.
            var part = Assert.Single(report["DefectedParts"].Objects());
            Assert.Equal(("Spring", "TW-200-22", "1"), (part.Str("Name"), part.Str("Number"), part.Str("Amount")));

            phone.Tap("button: Home");
            Assert.Contains("> MenuPage", phone.Screen);
        }

        [Fact]
        public void A_tool_document_is_listed_downloads_and_opens()
        {
            var phone = SpecialTools();
            Scan(phone, TestHelpers.Barcode(TorqueWrench));
            phone.Tap("ST-0042");
            phone.Tap("| Documents");
            Assert.Contains("row: TW-200 operating manual | TW-200 operating manual.pdf", phone.Screen);
            Assert.Contains("row: Calibration certificate ST-0042 |", phone.Screen);
            Assert.DoesNotContain("HP-100", phone.Screen);

            phone.Tap("TW-200 operating manual.pdf");
            // The double space matches the app's prompt text exactly.
            Assert.Contains("Are you sure you want to download  TW-200 operating manual.pdf", phone.Screen);
            phone.Answer("Yes");
            // The phone's printed log records the Android open call. Group 1 is the local path of
            // the downloaded file, and comparing its bytes with the server's file proves the
            // download is intact.
            var opened = Regex.Match(phone.Printed, @"\[android\] open (.+) as application/pdf").Groups[1].Value;
            Assert.Equal(File.ReadAllBytes(phone.Server.Store.FilePath("tw200_operating_manual.pdf")), File.ReadAllBytes(opened));
        }

        [Fact]
        public void A_suggestion_is_stored_and_the_summary_leads_to_another_report()
        {
            var phone = SpecialTools();
            Scan(phone, TestHelpers.Barcode(HydraulicPress));
            phone.Tap("ST-0107");
            phone.Tap("button: Next");
            Assert.Contains("label: Please describe the suggestion.", phone.Screen);
            phone.Type("editor:", "A longer hose would help");
            phone.Tap("button: Send");

            Assert.Contains("> ReportSummaryPage", phone.Screen);
            // A suggestion's text is stored under Suggestion rather than Content, so the report is
            // looked up by that field.
            var report = Reports(phone).Last(r => r.Str("Suggestion") == "A longer hose would help");
            Assert.Equal(("Suggestion", Phone.InternalUser, "HYDRAULIC-PRESS"), (report.Str("Kind"), report.Str("ReportedBy"), report["SpecialTool"].Str("Category")));

            // Add report returns to the tool list, and the scanned tool is still listed there.
            phone.Tap("button: Add report");
            Assert.Contains("> SpecialToolsListPage", phone.Screen);
            Assert.Contains("ST-0107", phone.Screen);
        }

        [Fact]
        public void Only_a_known_QR_code_adds_a_tool_once_and_a_deletion_asks_first_and_is_kept()
        {
            var phone = SpecialTools();
            // A CODE_128 barcode carrying only a serial number adds nothing, so the list stays
            // empty.
            Scan(phone, TestHelpers.Barcode("ST-0042", BarcodeFormat.CODE_128));
            Assert.Contains("label: No special tools added", phone.Screen);
            // An AVTOOL payload with an unknown serial and category produces the error label
            // instead of a row.
            Scan(phone, TestHelpers.Barcode("AVTOOL;SN=ST-9999;CAT=UNKNOWN"));
            Assert.Contains("label: Something went wrong", phone.Screen);

            Scan(phone, TestHelpers.Barcode(TorqueWrench));
            Scan(phone, TestHelpers.Barcode(TorqueWrench));
            // Scanning the same tool twice still leaves exactly one row for ST-0042.
            Assert.Single(Regex.Matches(phone.Screen, "row: .*ST-0042"));

            phone.Tap("tap: <ico_remove.png>");
            Assert.Contains("Are you sure you want to delete  ST-0042?", phone.Screen);
            // Answering No keeps the tool, so deletion needs an explicit Yes.
            phone.Answer("No");
            Assert.Contains("ST-0042", phone.Screen);
            phone.Tap("tap: <ico_remove.png>");
            phone.Answer("Yes");
            Assert.Contains("label: No special tools added", phone.Screen);

            // Leaving the list and entering it again shows that the deletion is kept.
            phone.Do("back");
            phone.Tap("Special tools");
            Assert.DoesNotContain("ST-0042", phone.Screen);
        }

        [Fact]
        public void Special_tools_are_for_internal_users_and_online_only()
        {
            // External users have no Special tools tile: SignInTests' external sign-in checks it.
            var phone = Phone.Start(_fixture);
            phone.SignIn(Phone.InternalUser);
            // The sign-in happens online first. Only then does the phone restart in offline mode,
            // keeping the signed-in state for the tile tap.
            phone.Restart(offline: true);
            phone.Tap("Special tools");
            // Offline, the tap does not open the tools list; the menu stays and shows the notice.
            Assert.Contains("> MenuPage", phone.Screen);
            Assert.Contains("Online mode only", phone.Screen);
        }

        [Fact]
        public void Feedback_from_the_drawer_is_stored_with_the_user_and_the_alert_returns()
        {
            var phone = Feedback(Phone.ExternalUser);
            phone.Type("editor:", "Scanning nameplates works well");
            phone.Tap("button: Send feedback");
            Assert.Contains("dialog: alert: Feedback sent", phone.Screen);
            phone.Answer("Ok");
            Assert.Contains("> MenuPage", phone.Screen);

            JsonObject stored;
            // The server may write to the store concurrently, so it is read under Sync. Copy gives
            // a snapshot that the assertions can use after the lock is released.
            lock (phone.Server.Store.Sync)
                stored = phone.Server.Store.Section("feedback").Objects().Last(f => f.Str("Content") == "Scanning nameplates works well").Copy();
            Assert.Equal(Phone.ExternalUser, stored.Str("SentBy"));
            Assert.Equal((Phone.ExternalUser, "Ewa", "Wiśniewska"), (stored["User"].Str("Email"), stored["User"].Str("Name"), stored["User"].Str("Surname")));
            Assert.False(string.IsNullOrEmpty(stored["UserDeviceInfo"].Str("Platform")));
            // The stored app version is expected to contain the PROD marker.
            Assert.Contains("PROD", stored["UserDeviceInfo"].Str("AppVersion"));
        }

        [Fact]
        public void Feedback_refuses_an_empty_text_and_sends_nothing_offline()
        {
            var phone = Feedback(Phone.InternalUser, offline: true);
            phone.Tap("button: Send feedback");
            // Sending an empty text is refused on the page before any network attempt.
            Assert.Contains("Please fill in the feedback", phone.Screen);

            phone.Type("editor:", "Sent while offline");
            phone.Tap("button: Send feedback");
            Assert.Contains("> FeedbackPage", phone.Screen);
            Assert.Contains("Check your internet connection", phone.Screen);
            // No feedback with this text may exist in the store after the offline send.
            lock (phone.Server.Store.Sync)
                Assert.DoesNotContain(phone.Server.Store.Section("feedback").Objects(), f => f.Str("Content") == "Sent while offline");
        }

        /// <summary>
        /// Signs in an internal user and opens the Special tools list. It asserts the page is
        /// reached, so every caller starts from that list.
        /// </summary>
        private Phone SpecialTools()
        {
            var phone = Phone.Start(_fixture);
            phone.SignIn(Phone.InternalUser);
            phone.Tap("Special tools");
            Assert.Contains("> SpecialToolsListPage", phone.Screen);
            return phone;
        }

        /// <summary>
        /// With offline set, the phone restarts offline after signing in, then opens Feedback from
        /// the side menu.
        /// </summary>
        private Phone Feedback(string user, bool offline = false)
        {
            var phone = Phone.Start(_fixture);
            phone.SignIn(user);
            if (offline)
                phone.Restart(offline: true);
            phone.Do("menu");
            phone.Tap("| Feedback");
            Assert.Contains("> FeedbackPage", phone.Screen);
            return phone;
        }

        /// <summary>Opens the scanner with "+" (it comes after a short pause) and shows it the image.</summary>
        private static void Scan(Phone phone, string image)
        {
            phone.Tap("button: +");
            // Polls up to 50 times at 100 ms, about five seconds, with an empty command between
            // checks so phone.Screen shows the current page. If the scanner never appears, the
            // scan is still sent and the following assertion fails.
            for (int i = 0; i < 50 && !phone.Screen.Contains("> QRScannerPage"); i++)
            {
                Thread.Sleep(100);
                phone.Do("");
            }
            phone.Do("scan " + image);
            // Every scan, accepted or refused, is expected to return to the tool list.
            Assert.Contains("> SpecialToolsListPage", phone.Screen);
        }

        private static void AddPart(Phone phone, string name, string number, string amount)
        {
            phone.Tap("button: +");
            // Collects the indexes of the entry fields in screen order. Name, number and amount
            // are assumed to be the first three, and fewer than three fields throws on indexing.
            var fields = Regex.Matches(phone.Screen, @"^\[(\d+)\] entry:", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToList();
            phone.Do($"type {fields[0]} {name}");
            phone.Do($"type {fields[1]} {number}");
            phone.Do($"type {fields[2]} {amount}");
            phone.Tap("button: Save");
        }

        /// <summary>
        /// Returns copies of all stored special tool reports, taken under the store lock, so
        /// callers can filter them without holding the lock.
        /// </summary>
        private static JsonObject[] Reports(Phone phone)
        {
            lock (phone.Server.Store.Sync)
                return phone.Server.Store.Section("specialToolReports").Objects().Select(r => r.Copy()).ToArray();
        }
    }
}
