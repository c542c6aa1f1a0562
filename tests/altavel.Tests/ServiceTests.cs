/*
 * Drives the app on a Phone to add, list and open recommended services and service events, then
 * checks both the screen and the server's store. Each test opens one product on one tab through
 * OpenProduct, acts by tapping and typing on numbered screen lines, and reads results back through
 * HasLine, Stored and Opened. External users type a date and free text, while internal users pick
 * coded types, notification emails and an engineer, whose stored codes are compared. The phone
 * book path is put into the process environment before every test, and all tests share one fixture
 * through the "phone" collection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Server;
using Xamarin.Essentials;
using Xunit;

namespace altavel.Tests
{
    /// <summary>
    /// Recommended services and service events: added from a product's RS and SE tabs,
    /// listed there, opened with their attachments.
    /// </summary>
    [Collection("phone")]
    public class ServiceTests
    {
        /// <summary>
        /// Tab labels tapped by OpenProduct on arrival and tapped again when a test switches to the
        /// other tab.
        /// </summary>
        private const string RsTab = "Recommended services list";
        private const string SeTab = "Service events list";

        /// <summary>
        /// Shared by every class in the "phone" collection, so any state it holds outlives a single
        /// test.
        /// </summary>
        private readonly PhoneFixture _fixture;

        public ServiceTests(PhoneFixture fixture)
        {
            _fixture = fixture;
            // The device's phone book, as stubs/start gives it.
            Environment.SetEnvironmentVariable("ALTAVEL_CONTACTS", Path.Combine(RepoRoot(), "stubs", "contacts.json"));
        }

        [Fact]
        public void External_user_adds_a_recommended_service_with_a_file_that_downloads_again()
        {
            // Product 700101 is opened on the RS tab; other tests use it too, so the checks look
            // up this test's own comment text instead of counting rows.
            var phone = OpenProduct(Phone.ExternalUser, "700101", RsTab);
            // The file holds sixteen random bytes from a new Guid, so the later byte comparison
            // can only pass with this exact file.
            var file = NewFile("offer.pdf");
            phone.Tap("button: +");
            phone.Type("date:", Day(60));
            phone.Type("entry:", "Replace the DC capacitor bank");
            phone.Tap("dravevio_plus_32.svg");
            // Hands the file path to the phone as the picked photo, which becomes the service's
            // attachment.
            phone.Do("photo " + file);
            phone.Tap("button: Save");
            Assert.Contains("Recommended service added with the attachment", phone.Screen);

            phone.Answer("Ok");
            // Sixty days ahead passes the external form's future-date rule.
            HasLine(phone, "row:", "User service", Day(60), "Replace the DC capacitor bank");
            // Single inside Stored fails if no stored service, or more than one, has this comment.
            var rs = Stored(phone, "recommendedServices", "Comment", "Replace the DC capacitor bank");
            Assert.Equal(("700101", Day(60), Phone.ExternalUser), (rs.Str("InstallationId"), rs.Str("PlannedDate"), rs.Str("CreatedBy")));
            // The stored document's OwnerId links it to the stored service's Id.
            Assert.Equal("offer.pdf", Stored(phone, "documents", "OwnerId", rs.Str("Id")).Str("Name"));

            phone.Tap("button: +");
            phone.Type("date:", Day(61));
            phone.Type("entry:", "Check the fan bearings");
            phone.Tap("dravevio_plus_32.svg");
            // A zero-byte attachment: after Save the test expects a question answered No and then
            // a message answered Ok, and the service is still listed afterwards.
            phone.Do("photo " + TestHelpers.WriteFile("empty.pdf", new byte[0]));
            phone.Tap("button: Save");
            phone.Answer("No");
            phone.Answer("Ok");
            HasLine(phone, "row:", "User service", Day(61), "Check the fan bearings");

            // The saved service is opened again; answering Yes downloads its attachment, and the
            // opened file's bytes must equal the picked file's bytes.
            phone.Tap("Replace the DC capacitor bank");
            Assert.Contains("> RecommendedServicePage", phone.Screen);
            phone.Tap("offer.pdf");
            phone.Answer("Yes");
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Opened(phone, "offer.pdf", "application/pdf")));
        }

        [Fact]
        public void Internal_user_adds_a_recommended_service_with_notification_emails()
        {
            var phone = OpenProduct(Phone.InternalUser, "700101", RsTab);
            phone.Tap("button: +");
            phone.Tap("Service type");
            // The type list must offer one type and leave out another.
            Assert.Contains("item: Firmware update", phone.Screen);
            Assert.DoesNotContain("Battery replacement", phone.Screen);
            phone.Tap("item: Retrofit");
            phone.Type("entry:", "Retrofit the fan drive with a new control board");

            // The form shows more than one plus icon; the last one is expected to open the phone
            // book.
            TapLast(phone, "dravevio_plus_32.svg");
            Assert.Contains("> PhoneBookPage", phone.Screen);
            Assert.DoesNotContain("Pizzeria", phone.Screen);
            phone.Tap("jan.kowalczyk@steelworks.example");
            phone.Tap("button: Add new contact");
            // The third matching entry line takes the new address.
            Type(phone, "entry:", 3, "ola.nowak@steelworks.example");
            phone.Tap("button: Add new contact");
            // A search for "jan" must hide the address just added, and clearing the search brings
            // it back so it can be ticked.
            phone.Type("search", "jan");
            Assert.DoesNotContain("ola.nowak@steelworks.example", phone.Screen);
            phone.Type("search", "");
            phone.Tap("ola.nowak@steelworks.example");
            phone.Tap("button: Save");
            Assert.Contains("label: jan.kowalczyk@steelworks.example", phone.Screen);
            Assert.Contains("label: ola.nowak@steelworks.example", phone.Screen);

            phone.Tap("button: Save");
            Assert.Contains("Recommended service added", phone.Screen);
            phone.Answer("Ok");
            // No date is typed on this form, so the row is expected to carry today's date.
            HasLine(phone, "row:", "Retrofit", Day(0), "Retrofit the fan drive with a new control board");
            var rs = Stored(phone, "recommendedServices", "Comment", "Retrofit the fan drive with a new control board");
            Assert.Equal("RET", rs.Str("TypeCode"));
            // Sorted so the comparison does not depend on the order in which the emails were
            // stored.
            Assert.Equal(new[] { "jan.kowalczyk@steelworks.example", "ola.nowak@steelworks.example" }, rs["NotificationEmails"].Strings().OrderBy(x => x));
            // The null-conditional chain skips notifications without that data, and Last takes the
            // newest one for this service's Id.
            var sent = phone.Server.Store.Section("notifications").Objects().Last(n => n["Data"]?["RecommenededService"]?.Str("Id") == rs.Str("Id"));
            Assert.Contains("ola.nowak@steelworks.example", sent["Data"]["RecommenededService"].Str("NotificationEmails"));
        }

        [Fact]
        public void External_user_adds_a_past_service_event()
        {
            var phone = OpenProduct(Phone.ExternalUser, "700102", SeTab);
            phone.Tap("button: +");
            // Three days back passes the past-date rule for service events.
            phone.Type("date:", Day(-3));
            phone.Type("entry:", "Motor bearings greased");
            phone.Tap("button: Save");
            Assert.Contains("Service event registered", phone.Screen);

            phone.Answer("Ok");
            HasLine(phone, "row:", "User service", Day(-3));
            var se = Stored(phone, "serviceEvents", "Description", "Motor bearings greased");
            // The form asks for no order number, and the stored event is expected to carry N/A.
            Assert.Equal(("700102", Day(-3), "N/A"), (se.Str("InstallationId"), se.Str("Date"), se.Str("OrderNumber")));
        }

        [Fact]
        public void Internal_user_adds_a_service_event_with_an_engineer_found_by_lookup()
        {
            var phone = OpenProduct(Phone.InternalUser, "700102", SeTab);
            phone.Tap("button: +");
            phone.Tap("Service type");
            phone.Tap("item: Repair");
            phone.Tap("Payment types");
            phone.Tap("item: Warranty");
            phone.Tap("Service engineer");
            // Typing the search runs the engineer lookup; the match is then tapped by its
            // displayed name.
            phone.Type("search", "wójcik");
            phone.Tap("Katarzyna Wójcik");
            phone.Tap("Problem types");
            phone.Tap("item: Vibration");
            // The third matching entry line takes the description.
            Type(phone, "entry:", 3, "Fan vibration above limit");
            // Offline makes the first save fail with a connection message; the finally block
            // resets the static flag so a failing assertion cannot leave later tests offline.
            StandIn.Offline = true;
            try
            {
                phone.Tap("button: Save");
                Assert.Contains("label: Check your internet connection", phone.Screen);
            }
            finally
            {
                StandIn.Offline = false;
            }
            // The retry succeeds with the values already chosen, so the form kept them after the
            // failed save.
            phone.Tap("button: Save");
            Assert.Contains("Service event added", phone.Screen);

            phone.Answer("Ok");
            HasLine(phone, "row:", "Repair", Day(0));
            var se = Stored(phone, "serviceEvents", "Description", "Fan vibration above limit");
            // Each picked item is stored as its code, and the engineer as the lookup result's Id.
            Assert.Equal(("REP", "WAR", "P-1004", "VIB"), (se.Str("TypeCode"), se.Str("PaymentCode"), se.Str("ServiceEngineerId"), se.Str("ProblemTypeCode")));
        }

        [Fact]
        public void Internal_user_opens_a_recommended_service_and_a_service_event_and_downloads_their_files()
        {
            var phone = OpenProduct(Phone.InternalUser, "700101", RsTab);
            // A stored service is opened by its comment; its type and a numeric field must show on
            // the detail page.
            phone.Tap("DC capacitors near end of life");
            Assert.Contains("label: Retrofit", phone.Screen);
            Assert.Contains("label: 4200", phone.Screen);
            phone.Tap("Quotation Q-25-0301.pdf");
            phone.Answer("Yes");
            // The downloaded name is the tapped label with its spaces removed.
            Opened(phone, "QuotationQ-25-0301.pdf", "application/pdf");

            // Back returns to the product page so the other tab can be chosen.
            phone.Do("back");
            phone.Tap(SeTab);
            // Service events are listed by date and opened by tapping that date.
            phone.Tap("2024-09-12");
            Assert.Contains("label: Piotr Zieliński", phone.Screen);
            Assert.Contains("label: Cooling fans cleaned, parameters backed up, no faults in log.", phone.Screen);
            phone.Tap("Service report SO-24-0912.pdf");
            phone.Answer("Yes");
            Opened(phone, "ServicereportSO-24-0912.pdf", "application/pdf");
        }

        [Fact]
        public void External_user_opens_a_service_event_from_the_list()
        {
            var phone = OpenProduct(Phone.ExternalUser, "700103", SeTab);
            phone.Tap("2023-11-07");
            Assert.Contains("> ServiceEventPage", phone.Screen);
            Assert.Contains("label: Breaker contact resistance within limits.", phone.Screen);
            Assert.Contains("Service report SO-23-1107.pdf", phone.Screen);
        }

        [Fact]
        public void External_forms_refuse_a_past_service_date_empty_details_and_a_future_event_date()
        {
            // The closing checks require that no service or event at all is stored for product
            // 700107.
            var phone = OpenProduct(Phone.ExternalUser, "700107", RsTab);
            phone.Tap("button: +");
            // Yesterday is refused for a recommended service.
            phone.Type("date:", Day(-1));
            phone.Type("entry:", "Check the cooling fan");
            phone.Tap("button: Save");
            Assert.Contains("label: Select future date", phone.Screen);
            phone.Type("date:", Day(1));
            // With a valid date, an empty entry triggers the description check.
            phone.Type("entry:", "");
            phone.Tap("button: Save");
            Assert.Contains("label: Description empty", phone.Screen);

            phone.Do("back");
            phone.Tap(SeTab);
            phone.Tap("button: +");
            // Tomorrow is refused for a service event, and the new-event page stays open.
            phone.Type("date:", Day(1));
            phone.Type("entry:", "Cooling fan replaced");
            phone.Tap("button: Save");
            Assert.Contains("label: Select past date", phone.Screen);
            Assert.Contains("> NewServiceEventPage", phone.Screen);
            Assert.DoesNotContain(phone.Server.Store.Section("recommendedServices").Objects(), x => x.Str("InstallationId") == "700107");
            Assert.DoesNotContain(phone.Server.Store.Section("serviceEvents").Objects(), x => x.Str("InstallationId") == "700107");
        }

        [Fact]
        public void Internal_recommended_service_form_refuses_no_type_long_details_and_a_bad_email()
        {
            var phone = OpenProduct(Phone.InternalUser, "700104", RsTab);
            phone.Tap("button: +");
            phone.Type("entry:", "Check the breaker");
            phone.Tap("button: Save");
            Assert.Contains("label: Please choose service type", phone.Screen);
            phone.Tap("Service type");
            phone.Tap("item: Inspection");
            // A thousand characters exceed the comment length limit.
            phone.Type("entry:", new string('x', 1000));
            phone.Tap("button: Save");
            Assert.Contains("label: Comment is too long", phone.Screen);

            TapLast(phone, "dravevio_plus_32.svg");
            phone.Tap("button: Add new contact");
            // Input without an @ is refused with a toast, and the popup stays open.
            Type(phone, "entry:", 3, "breaker-team.example");
            phone.Tap("button: Add new contact");
            Assert.Contains("toast: Email is not valid", phone.Screen);
            Assert.Contains("popup: AddEmailPopupPage", phone.Screen);
            Assert.DoesNotContain(phone.Server.Store.Section("recommendedServices").Objects(), x => x.Str("InstallationId") == "700104");
        }

        [Fact]
        public void Engineer_lookup_refuses_an_empty_search_and_reports_no_match()
        {
            var phone = OpenProduct(Phone.InternalUser, "700104", SeTab);
            phone.Tap("button: +");
            phone.Tap("Service engineer");
            // Count of lookup requests already in the server log before the empty search.
            var lookups = Regex.Matches(phone.ServerLog, "people-lookup").Count;
            phone.Tap("dravevio_search_32.svg");
            Assert.Contains("label: Please provide engineer name", phone.Screen);
            // An empty search must not add a lookup request to the log.
            Assert.Equal(lookups, Regex.Matches(phone.ServerLog, "people-lookup").Count);
            // An unknown name does reach the lookup and gets an info alert.
            phone.Type("search", "Nobody Known");
            Assert.Contains("dialog: alert 'Info': Engineer not found", phone.Screen);
            phone.Answer("Ok");
            phone.Do("back");
            // Leaving the lookup without an engineer and saving stops first at the missing service
            // type.
            phone.Tap("button: Save");
            Assert.Contains("label: Please choose service type", phone.Screen);
        }

        // ---- helpers ----

        /// <summary>Signs in and opens a product of Steelworks Krakow on one of its tabs: Sites, the site, its Products tab.</summary>
        private Phone OpenProduct(string user, string installationId, string tab)
        {
            // Sign-in, navigation and the check that the product page opened are done by
            // TestHelpers; only the tab is chosen here.
            var phone = TestHelpers.OpenProduct(_fixture, user, "Steelworks Krakow", installationId);
            phone.Tap(tab);
            return phone;
        }

        /// <summary>
        /// Formats today plus an offset as year-month-day with the invariant culture, so the text
        /// does not depend on the machine's locale; Day(-3) is three days before today.
        /// </summary>
        private static string Day(int fromToday) => DateTime.Today.AddDays(fromToday).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

        private static JsonObject Stored(Phone phone, string section, string field, string value)
        {
            // Holding Store.Sync keeps the section from being read while another holder of that
            // lock changes it; Single throws on zero or several matches.
            lock (phone.Server.Store.Sync)
            {
                return phone.Server.Store.Section(section).Objects().Single(x => x.Str(field) == value);
            }
        }

        /// <summary>The file the head's DownloadService opened, by the line the Android stand-in printed.</summary>
        private static string Opened(Phone phone, string name, string type)
        {
            // Matches the printed line "[android] open <path>/Download/<name> as <type>"; name and
            // type are escaped so dots count literally, and the path may hold no whitespace. Group
            // 1 is the full path, which callers read back as a file.
            var match = Regex.Match(phone.Printed, @"\[android\] open (\S+/Download/" + Regex.Escape(name) + ") as " + Regex.Escape(type));
            Assert.True(match.Success, "nothing opened " + name + ":\n" + phone.Printed);
            return match.Groups[1].Value;
        }

        private static void HasLine(Phone phone, params string[] parts)
        {
            // Passes if any single screen line contains every part, in any order; the failure
            // message prints the whole screen.
            Assert.True(phone.Screen.Split('\n').Any(x => parts.All(x.Contains)), "no line with " + string.Join(", ", parts) + ":\n" + phone.Screen);
        }

        private static void TapLast(Phone phone, string text)
        {
            // Only element lines, which begin with "[" and a number, count; the last one holding
            // the text is tapped by that number.
            var line = phone.Screen.Split('\n').Last(x => x.StartsWith("[") && x.Contains(text));
            phone.Do("tap " + TestHelpers.NumberOf(line));
        }

        /// <summary>Types into the nth (from 1) field whose line holds the text.</summary>
        private static void Type(Phone phone, string text, int nth, string value)
        {
            // nth counts from 1, so it is shifted for the zero-based ElementAt, which throws when
            // fewer lines match.
            var line = phone.Screen.Split('\n').Where(x => x.StartsWith("[") && x.Contains(text)).ElementAt(nth - 1);
            phone.Do("type " + TestHelpers.NumberOf(line) + " " + value);
        }

        private static string NewFile(string name) => TestHelpers.WriteFile(name, Guid.NewGuid().ToByteArray());

        private static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test binaries' folder until it reaches a folder holding
            // altavel.sln.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "altavel.sln")))
                dir = dir.Parent;
            return dir.FullName;
        }
    }
}
