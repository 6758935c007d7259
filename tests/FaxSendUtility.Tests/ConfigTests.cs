/*
 * Checks that settings written through one Config are read back by a fresh one, and that the
 * stored password is a Base64 string that hides the plain text and decrypts back to it. The round
 * trip works only because WithConfig makes each Config unreachable and runs its finalizer, which
 * saves, before the next Config is made and reads the settings.
 */
using System;
using System.Threading;
using FaxSendUtility;
using Xunit;

namespace FaxSendUtility.Tests
{
    public class ConfigTests
    {
        // Hands a new Config, made on a thread of its own so that no stack slot keeps it alive, to
        // use; the Config then saves in its finalizer, as it does when the program exits.
        static void WithConfig(Action<Config> use)
        {
            var thread = new Thread(() => use(new Config()));
            thread.Start();
            thread.Join();
            // The thread has been joined, so nothing still refers to the Config. Collect queues it
            // for finalization, and WaitForPendingFinalizers blocks until its save has run;
            // without the wait, the next Config could read the settings before they are written.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void SettingsSurviveSaveAndPasswordIsKeptOnlyWhenRemembered()
        {
            WithConfig(c =>
            {
                c.Username = "anna";
                c.Password = Config.ConvertToSecureString("secret");
                c.SavePassword = true;
                c.SecureConnection = false;
                c.DefaultFaxbox = "3612345678";
                c.Language = "en";
            });
            string username = null, password = null, faxbox = null, language = null;
            bool secure = true;
            WithConfig(c =>
            {
                username = c.Username;
                password = Config.ConvertToUnsecureString(c.Password);
                secure = c.SecureConnection;
                faxbox = c.DefaultFaxbox;
                language = c.Language;
            });
            Assert.Equal("anna", username);
            Assert.Equal("secret", password);
            Assert.False(secure);
            Assert.Equal("3612345678", faxbox);
            Assert.Equal("en", language);

            // Saving again with SavePassword off must drop the stored password but keep the user
            // name. The next Config then gives an empty string for the password.
            WithConfig(c => c.SavePassword = false);
            WithConfig(c =>
            {
                username = c.Username;
                password = Config.ConvertToUnsecureString(c.Password);
            });
            Assert.Equal("anna", username);
            Assert.Equal("", password);
        }

        [Fact]
        public void PasswordIsProtectedWithDpapi()
        {
            string stored = Config.EncryptString(Config.ConvertToSecureString("secret"));
            // The stored value is decoded from Base64 and read as UTF-16, the encoding of .NET
            // strings, so the plain "secret" must not appear in it as UTF-16 characters.
            Assert.DoesNotContain("secret", System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(stored)));
            Assert.Equal("secret", Config.ConvertToUnsecureString(Config.DecryptString(stored)));
        }
    }
}
