using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using FaxSendUtility;
using Xunit;

namespace FaxSendUtility.Tests
{
    // Runs the fax and sign-in stand-in on a free loopback port and points the settings at it.
    public class FaxServiceFixture : IDisposable
    {
        Process service;

        /// <summary>
        /// Binding to port 0 lets the operating system choose a free port. The port is read and
        /// then released, so the service can bind it.
        /// </summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public FaxServiceFixture()
        {
            int port = FreePort();
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FaxService.exe");
            // The port is the service's only argument; the service exits with code 2 if it is
            // given anything else.
            service = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port) { UseShellExecute = false });
            // Tries to connect up to 100 times, 100 ms apart (about 10 s). If the port never
            // opens, the loop ends without an error and the tests fail later.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", port).Close();
                    break;
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // FaxApiUrl takes host:port/ with no scheme, while IndapassUrl takes a full http URL.
            // WithFailingServer's scheme argument keeps these two forms.
            Properties.Settings.Default["FaxApiUrl"] = "127.0.0.1:" + port + "/";
            Properties.Settings.Default["IndapassUrl"] = "http://127.0.0.1:" + port + "/";
        }

        public void Dispose()
        {
            service.Kill();
        }
    }

    public class ServiceTests : IClassFixture<FaxServiceFixture>
    {
        // Runs call while a timer on this thread closes the message boxes that it shows.
        static void ClosingMessageBoxes(Action call)
        {
            using (var timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                // A Windows Forms timer ticks only while this thread pumps messages, as it does
                // inside a modal dialog's loop. Each tick closes every form in
                // Application.OpenForms.
                timer.Tick += (s, e) => { foreach (Form box in Application.OpenForms.Cast<Form>().ToArray()) box.Close(); };
                timer.Start();
                call();
            }
        }

        // Runs call with the setting pointed at a loopback server that answers each request with
        // status 500.
        static void WithFailingServer(string setting, string scheme, Action call)
        {
            // The original value is kept so that the finally block can restore it even if the call
            // throws.
            object url = Properties.Settings.Default[setting];
            int port = FaxServiceFixture.FreePort();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            // Answers each request with status 500. Once server.Close runs, GetContext throws and
            // the catch ends this thread.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        HttpListenerContext context = server.GetContext();
                        context.Response.StatusCode = 500;
                        context.Response.Close();
                    }
                }
                catch (Exception) { }
            }).Start();
            Properties.Settings.Default[setting] = scheme + "127.0.0.1:" + port + "/";
            try
            {
                ClosingMessageBoxes(call);
            }
            finally
            {
                Properties.Settings.Default[setting] = url;
                server.Close();
            }
        }

        [Fact]
        public void SignInListsFaxboxesAndWrongPasswordGivesReason()
        {
            var api = new ObrirenApi("anna", "secret", false, false);
            Assert.True(api.IsOnline());
            // anna's two faxboxes come from the service's login answer. After logout, IsOnline is
            // false.
            Assert.Equal(new[] { "3612345678", "3687654321" }, api.Faxboxes);
            api.logout();
            Assert.False(api.IsOnline());

            var refused = new ObrirenApi("anna", "wrong", false, false);
            Assert.False(refused.IsOnline());
            // The reason text from the service's refusal comes back as LastError.
            Assert.Equal("Wrong user name or password", refused.LastError);

            WithFailingServer("FaxApiUrl", "", () => Assert.False(new ObrirenApi("anna", "secret", false, false).IsOnline()));
        }

        [Fact]
        public void SendUploadsTheTiffAndStatusEndsInSentbox()
        {
            var api = new ObrirenApi("anna", "secret", false, false);
            // "12ab" fails the service's check that a fax number is digits with an optional
            // leading '+'. validate therefore gives false with that reason, while "+3619876543"
            // passes.
            Assert.False(api.validate("3612345678", "12ab", 2));
            Assert.Equal("Invalid fax number", api.LastError);
            Assert.True(api.validate("3612345678", "+3619876543", 2));

            var fax = new FaxDocument();
            fax.AppendPage(new Bitmap(40, 30));
            fax.AppendPage(new Bitmap(40, 30));
            fax.FlushPages();
            string faxId = api.send("3612345678", "+3619876543", fax);
            Assert.NotNull(faxId);
            string stored = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "faxes", faxId + ".tif");
            // The service saves each upload as faxes/<id>.tif in its own folder, which is this
            // test's base folder. Matching the bytes shows the TIFF arrived unchanged.
            Assert.Equal(fax.GetStream().ToArray(), File.ReadAllBytes(stored));

            // The service counts polls per fax: the first poll gives outbox and not in progress,
            // the second gives in progress, and the third gives sentbox with disposition 0. An
            // extra getFaxStatus call would shift this sequence. An unknown id gives null instead
            // of an exception.
            FaxStatus status = api.getFaxStatus(faxId);
            Assert.Equal("outbox", status.position);
            Assert.False(status.inProgress);
            Assert.True(api.getFaxStatus(faxId).inProgress);
            status = api.getFaxStatus(faxId);
            Assert.Equal("sentbox", status.position);
            Assert.Equal(0, status.disposition);
            Assert.Null(api.getFaxStatus("no-such-fax"));
            api.logout();
        }

        [Fact]
        public void SendFromTheMainWindowShowsTheStatusAndEnablesTheFormAgain()
        {
            Program.cfg.Username = "anna";
            Program.cfg.Password = Config.ConvertToSecureString("secret");
            Program.cfg.SavePassword = true;
            Program.cfg.SecureConnection = false;
            Program.faxDoc = new FaxDocument();
            Program.faxDoc.AppendPage(new Bitmap(40, 30));
            Program.faxDoc.FlushPages();
            // While this is true, touching a control from any thread but the one that made it
            // throws, so the test fails if the send does that. The finally block turns it off
            // again.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                using (var form = new SendFax())
                {
                    form.Show();
                    form.Controls["faxNumberTxt"].Text = "+3619876543";
                    ((Button)form.Controls["sendBtn"]).PerformClick();
                    // Right after the click the number field is disabled. The loop then pumps
                    // messages for up to about 10 s until sendBtn is enabled again.
                    Assert.False(form.Controls["faxNumberTxt"].Enabled);
                    for (int i = 0; i < 100 && !form.Controls["sendBtn"].Enabled; i++)
                    {
                        Application.DoEvents();
                        Thread.Sleep(100);
                    }
                    // The message label shows the "sending_done" text, filled with a line break
                    // and the service's status string for one page to the number.
                    Assert.Equal(string.Format(Babel.Msg("sending_done"), Environment.NewLine, "1 page(s) to +3619876543"), form.Controls["messageLbl"].Text);
                    Assert.True(form.Controls["faxNumberTxt"].Enabled && form.Controls["settingsBtn"].Enabled);
                    form.Close();
                }
            }
            finally
            {
                Control.CheckForIllegalCrossThreadCalls = false;
                // Resets the static state that other tests also use.
                Program.cfg.SavePassword = false;
                Program.faxDoc = null;
            }
        }

        [Fact]
        public void ThirdPartySignInGivesTokenForTheFaxService()
        {
            var indapass = new IndapassApi();
            // authenticate sets indaAuth and a psid. Its token is then given to ObrirenApi with
            // "indapass" as the user name, and the fax API signs in to an account with a single
            // faxbox.
            Assert.True(indapass.authenticate("bela", "titok"));
            Assert.True(indapass.indaAuth);
            Assert.NotNull(indapass.psid);

            var api = new ObrirenApi("indapass", indapass.token, true, false);
            Assert.True(api.IsOnline());
            Assert.Equal(new[] { "3611112222" }, api.Faxboxes);
            api.logout();
            Assert.True(indapass.logout());

            ClosingMessageBoxes(() => Assert.False(new IndapassApi().authenticate("bela", "wrong")));
            // cili's password holds a quote, '&', '+', '%', a backslash and a non-ASCII letter, so
            // sign-in works only if each of these survives the encoding of the request and its
            // decoding by the service.
            ClosingMessageBoxes(() => Assert.True(new IndapassApi().authenticate("cili", "j\"e&l+s%z\\ó")));
            WithFailingServer("IndapassUrl", "http://", () => Assert.False(new IndapassApi().authenticate("bela", "titok")));
        }
    }
}
