using System;
using System.Threading;
using FaxSendUtility;
using Xunit;

namespace FaxSendUtility.Tests
{
    public class ConfigTests
    {
        static void SaveAndDrop(Action<Config> change)
        {
            // Made on a thread of its own, so no stack slot keeps it alive; Config saves in its
            // finalizer, as it does when the program exits.
            var thread = new Thread(() => change(new Config()));
            thread.Start();
            thread.Join();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void SettingsSurviveSaveAndPasswordIsKeptOnlyWhenRemembered()
        {
            SaveAndDrop(c =>
            {
                c.Username = "anna";
                c.Password = Config.ConvertToSecureString("secret");
                c.SavePassword = true;
                c.SecureConnection = false;
                c.DefaultFaxbox = "3612345678";
                c.Language = "en";
            });
            var cfg = new Config();
            Assert.Equal("anna", cfg.Username);
            Assert.Equal("secret", Config.ConvertToUnsecureString(cfg.Password));
            Assert.False(cfg.SecureConnection);
            Assert.Equal("3612345678", cfg.DefaultFaxbox);
            Assert.Equal("en", cfg.Language);

            SaveAndDrop(c => c.SavePassword = false);
            cfg = new Config();
            Assert.Equal("anna", cfg.Username);
            Assert.Equal("", Config.ConvertToUnsecureString(cfg.Password));
            GC.KeepAlive(cfg);
        }

        [Fact]
        public void PasswordIsProtectedWithDpapi()
        {
            string stored = Config.EncryptString(Config.ConvertToSecureString("secret"));
            Assert.DoesNotContain("secret", System.Text.Encoding.Unicode.GetString(Convert.FromBase64String(stored)));
            Assert.Equal("secret", Config.ConvertToUnsecureString(Config.DecryptString(stored)));
        }
    }
}
