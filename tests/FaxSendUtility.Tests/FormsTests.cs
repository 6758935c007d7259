/*
 * Tests the Windows Forms side of the program: the Babel language tables, the SendFax window when
 * there is no document, prefilling and OK handling in the CredentialForm dialog, and the key
 * filter on the fax number field. The assembly attribute turns off parallel test runs, because
 * these tests and those in ServiceTests set static state such as Program.faxDoc and the settings.
 */
using System.Reflection;
using System.Windows.Forms;
using FaxSendUtility;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FaxSendUtility.Tests
{
    public class FormsTests
    {
        [Fact]
        public void LanguageFileSwitchesTextsAndMarksMissingKeys()
        {
            // A new Babel starts with "hu" loaded and already lists English under "en". GetText
            // looks up a text by its group and key.
            var babel = new Babel();
            Assert.Equal("hu", babel.currentLang);
            Assert.Equal("English", babel.langList["en"]);
            Assert.Equal("Küldés", babel.GetText(Babel.tTextGroup.Label, "send"));

            babel.LoadLanguage("en");
            Assert.Equal("Send", babel.GetText(Babel.tTextGroup.Label, "send"));
            Assert.Equal("Connecting...", babel.GetText(Babel.tTextGroup.Message, "connecting"));
            // A key with no text in the loaded language gives the "Translate me!" marker instead
            // of null or an exception.
            Assert.Equal("Translate me!", babel.GetText(Babel.tTextGroup.Message, "no_such_key"));
        }

        [Fact]
        public void MainWindowWithoutDocumentDisablesSend()
        {
            // Program.faxDoc is static and ServiceTests sets it, so it is cleared first. With no
            // document, the send button must be disabled.
            Program.faxDoc = null;
            using (var form = new SendFax())
            {
                form.Show();
                Assert.False(form.Controls["sendBtn"].Enabled);
                Assert.Equal(Babel.Lbl("send"), form.Controls["sendBtn"].Text);
                // The label still shows the Hungarian text, because no other language has been
                // loaded into this window.
                Assert.Equal("A cél fax szám", form.Controls["lblDstFaxnum"].Text);
            }
        }

        [Fact]
        public void SettingsDialogPrefillsPasswordOnlyWhenRemembered()
        {
            using (var form = new CredentialForm { Username = "anna", Password = "secret", savePassword = false })
            {
                form.Show();
                Assert.Equal("anna", form.Controls["usernameBox"].Text);
                // With savePassword false the password box stays empty, even though Password was
                // set.
                Assert.Equal("", form.Controls["passwordBox"].Text);
            }
            using (var form = new CredentialForm { Username = "anna", Password = "secret", savePassword = true })
            {
                form.Show();
                Assert.Equal("secret", form.Controls["passwordBox"].Text);
            }
        }

        [Fact]
        public void SettingsDialogOkCopiesFieldsBack()
        {
            using (var form = new CredentialForm())
            {
                form.Show();
                form.Controls["usernameBox"].Text = "bela";
                form.Controls["passwordBox"].Text = "pw";
                ((CheckBox)form.Controls["savePasswordBox"]).Checked = true;
                ((CheckBox)form.Controls["secureConnectionBox"]).Checked = false;
                ((ComboBox)form.Controls["cmbLanguage"]).SelectedIndex = -1;
                ((Button)form.Controls["okBtn"]).PerformClick();

                // SelectedIndex -1 leaves no language chosen, and after the OK click Language
                // comes back as "hu".
                Assert.Equal("bela", form.Username);
                Assert.Equal("pw", form.Password);
                Assert.True(form.savePassword);
                Assert.False(form.secureConnection);
                Assert.Equal("hu", form.Language);
            }
        }

        [Fact]
        public void FaxNumberFieldTakesDigitsPlusAndControlKeysOnly()
        {
            using (var form = new SendFax())
            {
                // The handler is private, so it is found by reflection and called with a null
                // sender. Handled false means the key gets through: digits, '+', backspace and
                // DEL. Letters, '-', '/' and ':' are blocked; in ASCII, '/' comes just before '0'
                // and ':' just after '9', so the range is checked at both edges.
                MethodInfo keyPress = typeof(SendFax).GetMethod("faxNumberTxt_KeyPress", BindingFlags.NonPublic | BindingFlags.Instance);
                foreach (char c in "0+\b\x7f")
                {
                    var e = new KeyPressEventArgs(c);
                    keyPress.Invoke(form, new object[] { null, e });
                    Assert.False(e.Handled);
                }
                foreach (char c in "a-/:")
                {
                    var e = new KeyPressEventArgs(c);
                    keyPress.Invoke(form, new object[] { null, e });
                    Assert.True(e.Handled);
                }
            }
        }
    }
}
