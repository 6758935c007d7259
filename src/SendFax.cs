/*
 * Main window that sends the current fax document, Program.faxDoc, through an ObrirenApi session.
 * SendFax_Load creates the api and shows the connection state. The settings dialog and the
 * connection button log in on the UI thread. Sending runs on a background thread that validates,
 * uploads, then polls the fax status once a second until it reaches the sent box or senderStop is
 * set. All status output goes through ShowMessage or Invoke onto the UI thread. Closing the form
 * stops that thread, waits for it, and logs out.
 */
using System;
using System.Threading;
using System.Runtime;
using System.Windows;
using System.Drawing;
using System.Windows.Forms;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Policy;

namespace FaxSendUtility
{
    public partial class SendFax : Form
    {
        /// <summary>
        /// Ends the sender's polling loop. It starts unsignaled, is set before replacing a running
        /// sender and on close, and is reset before each new sender starts.
        /// </summary>
        private ManualResetEvent senderStop = null;

        /// <summary>
        /// Assigned in SendFax_Load; every handler below relies on it.
        /// </summary>
        private ObrirenApi faxApi;
        /// <summary>
        /// The most recent sender thread; null until the first send.
        /// </summary>
        private Thread faxSenderThread;
        /// <summary>
        /// Matches ShowMessage so it can re-invoke itself on the UI thread.
        /// </summary>
        private delegate void smDelegate(string s, int i);

        public SendFax()
        {
            InitializeComponent();

            this.logoBox.Image = global::FaxSendUtility.Properties.Resources.faxemail_logo;
            senderStop = new ManualResetEvent(false);
        }

        /// <summary>
        /// With loading true, only shows the connecting text and icon ahead of a login call. With
        /// false, it rebuilds the faxbox list from the api when online, or empties it and shows
        /// LastError or a generic message when offline.
        /// </summary>
        private void UpdateOnlineState(bool loading = false)
        {
            if (loading)
            {
                connBtn.Text = Babel.Msg("connecting");
                connBtn.Image = global::FaxSendUtility.Properties.Resources.im_load;
            }
            else
            {
                if(faxApi.IsOnline()) {
                    this.faxboxesCmb.Items.Clear();
                    foreach (string faxbox in faxApi.Faxboxes)
                    {
                        this.faxboxesCmb.Items.Add(faxbox);
                    }
                    // IndexOf gives -1 when the configured default is not in the list. For
                    // faxboxes A and B, a default of B selects index 1 and a default of C falls
                    // back to index 0.
                    int selectedFaxbox = this.faxboxesCmb.Items.IndexOf(Program.cfg.DefaultFaxbox);
                    if (this.faxboxesCmb.Items.Count > 0)
                    {
                        if (selectedFaxbox >= 0)
                            this.faxboxesCmb.SelectedIndex = selectedFaxbox;
                        else
                            this.faxboxesCmb.SelectedIndex = 0;
                    }

                    this.connBtn.Text = Babel.Msg("conn_ok");
                    this.connBtn.Image = global::FaxSendUtility.Properties.Resources.im_ok;
                }
                else
                {
                    this.faxboxesCmb.Items.Clear();

                    this.connBtn.Text = faxApi.LastError.Length > 0 ? faxApi.LastError : Babel.Msg("no_conn");
                    this.connBtn.Image = global::FaxSendUtility.Properties.Resources.im_x;
                }

                this.BringToFront();
            }
        }

        /// <summary>
        /// Callable from the sender thread: if either control needs marshalling, it re-enters
        /// itself through Invoke, which blocks until the UI thread has run it. sign picks the icon:
        /// -1 red, 0 none, 1 green; any other value changes only the text.
        /// </summary>
        private void ShowMessage(string msg, int sign = 0)
        {
            if (messageLbl.InvokeRequired || statusImg.InvokeRequired)
            {
                Delegate dele = new smDelegate(ShowMessage);
                Invoke(dele, new object[] { msg, sign });
            }
            else
            {
                messageLbl.Text = msg;

                switch (sign)
                {
                    case -1:
                        this.statusImg.Image = global::FaxSendUtility.Properties.Resources.im_x;
                        break;
                    case 0:
                        this.statusImg.Image = null;
                        break;
                    case 1:
                        statusImg.Image = global::FaxSendUtility.Properties.Resources.im_ok;
                        break;
                }
            }
        }

        private void exitBtn_Click(object sender, EventArgs e)
        {
            Application.Exit();
        }

        /// <summary>
        /// Opens the credentials dialog prefilled from the config. Cancel leaves everything
        /// unchanged; otherwise the language, labels and credentials are applied and the api is
        /// logged in again if needed.
        /// </summary>
        private void settingsBtn_Click(object sender, EventArgs e)
        {
            CredentialForm credForm;
            credForm = new CredentialForm();
            credForm.Username = Program.cfg.Username;
            credForm.Password = Config.ConvertToUnsecureString(Program.cfg.Password);
            credForm.savePassword = Program.cfg.SavePassword;
            credForm.secureConnection = Program.cfg.SecureConnection;
            DialogResult result = credForm.ShowDialog();
            credForm.Dispose();
            if (result == DialogResult.Cancel)
                return;

            Program.cfg.Language = credForm.Language;
            Babel.get().LoadLanguage(Program.cfg.Language);
            LoadLabels();

            // Compares with the stored values before the assignments below overwrite them. After
            // those assignments the values would always match, and no logout would happen.
            if(Program.cfg.Username != credForm.Username
                || Config.ConvertToUnsecureString(Program.cfg.Password) != credForm.Password
                || Program.cfg.SecureConnection != credForm.secureConnection)
                faxApi.logout();

            Program.cfg.SavePassword = credForm.savePassword;
            Program.cfg.SecureConnection = credForm.secureConnection;
            Program.cfg.Username = credForm.Username;
            Program.cfg.Password = Config.ConvertToSecureString(credForm.Password);

            // After the logout above, or a failed earlier login, the api is offline, so one login
            // is tried with the new settings.
            if(!faxApi.IsOnline())
            {
                this.UpdateOnlineState(true);
                faxApi.login(Program.cfg.Username,
                    Config.ConvertToUnsecureString(Program.cfg.Password),
                    Program.cfg.SecureConnection);
            }
            this.UpdateOnlineState(false);
        }

        /// <summary>
        /// The api receives the stored username and password only when SavePassword is set. Without
        /// a fax document, sending and saving are disabled, since faxSender reads the document's
        /// page count.
        /// </summary>
        private void SendFax_Load(object sender, EventArgs e)
        {
            this.LoadLabels();

            if (Program.cfg.SavePassword)
            {
                faxApi = new ObrirenApi(Program.cfg.Username,
                    Config.ConvertToUnsecureString(Program.cfg.Password), false, Program.cfg.SecureConnection);
            }
            else
            {
                faxApi = new ObrirenApi(false);
            }

            if (Program.faxDoc == null)
            {
                saveFaxBtn.Enabled = false;
                sendBtn.Enabled = false;
            }

            this.UpdateOnlineState(false);

        }

        /// <summary>
        /// Stores the choice as the default, so UpdateOnlineState selects it again after the next
        /// refresh. This also fires when that method sets SelectedIndex itself.
        /// </summary>
        private void faxboxesCmb_SelectedIndexChanged(object sender, EventArgs e)
        {
            Program.cfg.DefaultFaxbox = (string)this.faxboxesCmb.SelectedItem;
        }

        /// <summary>
        /// Does nothing when already online; otherwise makes one login attempt with the stored
        /// settings.
        /// </summary>
        private void connBtn_Click(object sender, EventArgs e)
        {
            if (faxApi.IsOnline())
                return;

            UpdateOnlineState(true);

            faxApi.login(Program.cfg.Username,
                    Config.ConvertToUnsecureString(Program.cfg.Password),
                    Program.cfg.SecureConnection);

            UpdateOnlineState(false);
        }

        /// <summary>
        /// When offline, opens the settings dialog first, then proceeds whatever that dialog's
        /// outcome was.
        /// </summary>
        private void sendBtn_Click(object sender, EventArgs e)
        {
            if (!faxApi.IsOnline())
            {
                settingsBtn_Click(sender, e);
            }

            // These stay disabled until faxSender calls EnableSendControls on each of its return
            // paths.
            this.sendBtn.Enabled = false;
            this.faxboxesCmb.Enabled = false;
            this.faxNumberTxt.Enabled = false;
            this.settingsBtn.Enabled = false;

            // A sender still polling is signalled and given up to one second to end. It is
            // replaced whether or not it has ended.
            if (faxSenderThread != null && faxSenderThread.IsAlive)
            {
                senderStop.Set();
                faxSenderThread.Join(1000);
            }

            faxSenderThread = new Thread(faxSender);
            // Reset after the old sender was signalled and before the new one starts, so the new
            // loop does not see the earlier Set and quit at once.
            senderStop.Reset();
            // The faxbox and number are read here on the UI thread and passed as a two-element
            // array, so the thread never reads the controls.
            faxSenderThread.Start(new string[] { (string)this.faxboxesCmb.SelectedItem, this.faxNumberTxt.Text });
        }

        private void saveFaxBtn_Click(object sender, EventArgs e)
        {
            if (this.saveFaxDlg.ShowDialog() == DialogResult.OK)
            {
                // The button is disabled when there is no document, so faxDoc is not null here.
                Program.faxDoc.SaveAs(saveFaxDlg.FileName);
            }
        }
        /// <summary>
        /// Ctrl+Shift+S saves like the save button but checks faxDoc itself, because the key
        /// reaches the form even when the button is disabled. It returns true so the key is
        /// consumed even when nothing is saved.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if (keyData == (Keys.S | Keys.Shift | Keys.Control))
            {
                if (Program.faxDoc != null && this.saveFaxDlg.ShowDialog() == DialogResult.OK)
                {
                    Program.faxDoc.SaveAs(saveFaxDlg.FileName);
                }
                return true;
            }
            else
                return base.ProcessCmdKey(ref msg, keyData);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // Stops a sender still polling and waits for it, running its calls to this window, which
            // would fail once the window is gone. Then ends the session before exit: under Mono the
            // finalizer's logout request at shutdown never returns, and the program would not end.
            senderStop.Set();
            // A plain Join could wait forever while the sender is blocked in Invoke; polling every
            // 10 ms with DoEvents lets those calls run.
            while (faxSenderThread != null && !faxSenderThread.Join(10))
                Application.DoEvents();
            if (faxApi.IsOnline())
                faxApi.logout();
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Enables the controls that sendBtn_Click disabled. The sender calls it through Invoke.
        /// </summary>
        private void EnableSendControls()
        {
            this.sendBtn.Enabled = true;
            this.faxboxesCmb.Enabled = true;
            this.faxNumberTxt.Enabled = true;
            this.settingsBtn.Enabled = true;
        }

        /// <summary>
        /// Runs on its own thread, started by sendBtn_Click with the faxbox and the fax number read
        /// on the UI thread. Status text goes through ShowMessage, which marshals to the UI thread,
        /// and so do the controls enabled again at the end.
        /// </summary>
        private void faxSender(Object param = null)
        {
            // Index 0 holds the faxbox and index 1 the destination number.
            String[] destination = (String[])param;
            String transferId = null;
            ShowMessage(Babel.Msg("val_sending"));

            // The faxbox, number and page count are checked before any upload. On failure,
            // LastError is shown with the red icon.
            if (!faxApi.validate(destination[0], destination[1], Program.faxDoc.pageCount))
            {
                ShowMessage(String.Format(Babel.Msg("val_sending_failed"), Environment.NewLine, faxApi.LastError), -1);
                Invoke((MethodInvoker)EnableSendControls);
                return;
            }


            ShowMessage(String.Format(Babel.Msg("val_sending_ok_progress"), Environment.NewLine), 1);
            // Keeps the validation message on screen for 800 ms before the upload starts.
            Thread.Sleep(800);

            // A null transfer id means the upload failed; otherwise it identifies the fax in each
            // status query below.
            transferId = faxApi.send(destination[0], destination[1], Program.faxDoc);

            if (transferId == null)
            {
                ShowMessage(String.Format(Babel.Msg("upload_failed"), Environment.NewLine, faxApi.LastError), -1);
                Invoke((MethodInvoker)EnableSendControls);
                return;
            }

            try
            {
                // WaitOne(1000) returns false after a one-second timeout, so each pass polls once.
                // It returns true as soon as senderStop is set, which ends the loop.
                while (!this.senderStop.WaitOne(1000))
                {
                    FaxStatus status = faxApi.getFaxStatus(transferId);

                    // "outbox" means queued or sending, and polling continues. "sentbox" is final
                    // and ends the loop. Any other position shows the unknown-state message and
                    // keeps polling.
                    if(status.position == "outbox")
                    {
                        if(status.inProgress)
                        {
                            // A nonzero disposition selects the resend texts and includes dispMsg
                            // in them.
                            if(status.disposition == 0)
                            {
                                ShowMessage(Babel.Msg("sending_in_progress"));
                            }
                            else
                            {
                                ShowMessage(String.Format(Babel.Msg("resending_in_progress"), Environment.NewLine, status.dispMsg),
                                    (status.disposition == 0)?1:-1);
                            }
                        }
                        else
                        { // Waiting
                            if (status.disposition == 0)
                            {
                                ShowMessage(Babel.Msg("wait_to_send"));
                            }
                            else
                            {
                                ShowMessage(String.Format(Babel.Msg("wait_to_resend"), Environment.NewLine, status.dispMsg),
                                    (status.disposition == 0) ? 1 : -1);
                            }
                        }
                    }
                    else if(status.position == "sentbox")
                    {
                        // The final icon is green when the disposition is 0 and red otherwise.
                        ShowMessage(String.Format(Babel.Msg("sending_done"), Environment.NewLine, status.dispMsg),
                            (status.disposition == 0) ? 1 : -1);
                        break;
                    }
                    else
                    {
                        ShowMessage(Babel.Msg("unknown_disp"), -1);
                    }
                }
            }
            catch { }

            // Reached after the sent box, after a stop signal, or after an exception in the loop.
            Invoke((MethodInvoker)EnableSendControls);
        }

        private void faxNumberTxt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Control characters and space (codes up to 32), '+' and DEL pass through, so editing
            // keys keep working.
            if (e.KeyChar <= ' ' || e.KeyChar == '+' || e.KeyChar == 127)
                return;

            // Rejects every other non-digit. For example, '5' is accepted and '-' is blocked.
            if (e.KeyChar < '0' || e.KeyChar > '9')
                e.Handled = true;
        }

        /// <summary>
        /// Called at load and after the settings dialog. It resets connBtn to the connecting text,
        /// so both callers follow it with UpdateOnlineState(false) to show the real state.
        /// </summary>
        public void LoadLabels()
        {
            this.Text = Babel.Lbl("onfax_printer");
            this.settingsBtn.Text = Babel.Lbl("settings");
            this.sendBtn.Text = Babel.Lbl("send");
            this.exitBtn.Text = Babel.Lbl("exit");
            this.lblFaxnum.Text = Babel.Lbl("fxnum");
            this.lblDstFaxnum.Text = Babel.Lbl("dst_fxnum");
            this.connBtn.Text = Babel.Msg("connecting");
            this.messageLbl.Text = Babel.Lbl("pls_enter_num");
        }
    }
}
