using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using altavel.Droid;
using Headless;
using Server;
using Xamarin.Essentials;
using Xunit;

namespace altavel.Tests
{
    /// <summary>
    /// One server stand-in and one UI thread for the whole test run: Forms keeps its state in
    /// statics, and the process trusts one server certificate.
    /// </summary>
    public sealed class PhoneFixture : IDisposable
    {
        public PhoneFixture()
        {
            // The certificate file is named before the server makes its keys: once the process has
            // loaded its trusted roots, a later SSL_CERT_FILE is not read.
            var pem = Path.Combine(Path.GetTempPath(), "altavel-tests-" + Guid.NewGuid().ToString("N") + ".pem");
            Network.UseServer("http://127.0.0.1:9", pem);
            Server = ServerHost.StartAsync(new ServerOptions { Log = ServerLog, CertPemPath = pem }).GetAwaiter().GetResult();
            Network.UseServer(Server.ProxyUrl, pem);
            Loop = MainLoop.StartThread();
            Console.SetOut(Printed);
        }

        public ServerHandle Server { get; }

        /// <summary>
        /// One line per request the server stand-in answered.
        /// </summary>
        public StringWriter ServerLog { get; } = new StringWriter();

        public MainLoop Loop { get; }

        /// <summary>
        /// What the device stand-ins print (browser, dialer, opened files, analytics).
        /// </summary>
        public StringWriter Printed { get; } = new StringWriter();

        public void Dispose()
        {
            Server.DisposeAsync().AsTask().GetAwaiter().GetResult();
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }

    /// <summary>
    /// The app on the text screen, started through MainActivity as the launcher starts it.
    /// </summary>
    public sealed class Phone
    {
        public const string InternalUser = "anna.nowak@vendor.example";
        public const string ExternalUser = "ewa.wisniewska@steelworks.example";

        private readonly PhoneFixture _fixture;
        private TextScreen _screen;

        private Phone(PhoneFixture fixture, string dataDirectory)
        {
            _fixture = fixture;
            DataDirectory = dataDirectory;
        }

        public string DataDirectory { get; }

        /// <summary>
        /// The screen as printed after the last command.
        /// </summary>
        public string Screen { get; private set; }

        /// <summary>
        /// A new phone with an empty data folder.
        /// </summary>
        public static Phone Start(PhoneFixture fixture, bool offline = false)
        {
            var phone = new Phone(fixture, Path.Combine(Path.GetTempPath(), "altavel-tests", Guid.NewGuid().ToString("N")));
            phone.Restart(offline);
            return phone;
        }

        /// <summary>
        /// Starts the app again on the same data folder, as after `quit`.
        /// </summary>
        public Phone Restart(bool offline = false)
        {
            if (_screen != null)
            {
                _fixture.Loop.Send(() => _screen.App?.SendSleep());
            }

            // A new run of the app shows no dialog or popup left open by the one before.
            Acr.UserDialogs.UserDialogs.Instance = new Acr.UserDialogs.StandInUserDialogs();
            _fixture.Loop.Send(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(false));
            HeadlessForms.UseDataDirectory(DataDirectory);
            StandIn.Offline = offline;
            _fixture.Printed.GetStringBuilder().Clear();
            _fixture.Loop.Send(() =>
            {
                _screen = new TextScreen(_fixture.Loop);
                new MainActivity().PerformCreate();
            });
            Screen = _screen.Settle();
            return this;
        }

        public string Printed => _fixture.Printed.ToString();

        public string ServerLog => _fixture.ServerLog.ToString();

        public ServerHandle Server => _fixture.Server;

        public string Do(string command)
        {
            Screen = _screen.Command(command);
            return Screen;
        }

        /// <summary>
        /// The number of the first element whose line ends with the text, else of the first whose
        /// line contains it.
        /// </summary>
        public int Find(string text)
        {
            var lines = Screen.Split('\n').Where(x => x.StartsWith("[")).ToList();
            var line = lines.FirstOrDefault(x => x.EndsWith(text)) ?? lines.FirstOrDefault(x => x.Contains(text));
            Assert.True(line != null, $"'{text}' is not on the screen:\n{Screen}");
            return int.Parse(Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value);
        }

        public string Tap(string text) => Do("tap " + Find(text));

        public string Type(string field, string text) => Do($"type {Find(field)} {text}");

        public string Answer(string answer) => Do("answer " + answer);

        /// <summary>
        /// Signs in from the Start screen and accepts the terms on a first sign-in.
        /// </summary>
        public string SignIn(string email)
        {
            Tap("button: Login");
            Answer(email);
            if (Screen.Contains("PrivacyPage"))
            {
                Tap("switch:");
                Tap("button: Accept");
            }
            return Screen;
        }
    }
}
