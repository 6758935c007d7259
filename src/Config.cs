/*
 * Keeps the user's login settings in a loginInfo section of the per-user roaming configuration
 * file, and creates that section when it is absent. Each property reads or writes the section
 * directly. Password is stored as Base64 of data protected with the Windows data protection API
 * for the current user plus fixed entropy bytes, and is returned as a read-only SecureString. Save
 * blanks the stored password unless SavePassword is set, then writes the whole file.
 */
using System;
using System.Configuration;
using System.Security.AccessControl;
using System.Security;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace FaxSendUtility
{
    class Config
    {
        LoginInfoSection LoginInfo;
        Configuration config;
        /// <summary>
        /// EncryptString and DecryptString must use the same entropy bytes; otherwise Unprotect
        /// fails and DecryptString returns an empty string.
        /// </summary>
        static byte[] entropy = System.Text.Encoding.Unicode.GetBytes("ENTROPY_PLACEHOLDER");

        public string Username
        {
            get{ return LoginInfo.Username; }
            set{ LoginInfo.Username = value; }
        }

        public SecureString Password
        {
            // An empty or undecryptable stored value gives an empty SecureString rather than an
            // exception, because DecryptString catches the failure.
            get { return DecryptString(LoginInfo.Password); }
            set { LoginInfo.Password = EncryptString(value); }
        }

        public bool SavePassword
        {
            get { return LoginInfo.SavePassword; }
            set { LoginInfo.SavePassword = value; }
        }

        public bool SecureConnection
        {
            get { return LoginInfo.SecureConnection; }
            set { LoginInfo.SecureConnection = value; }
        }

        public string DefaultFaxbox
        {
            get { return LoginInfo.DefaultFaxbox; }
            set { LoginInfo.DefaultFaxbox = value; }
        }

        public string Language
        {
            get { return LoginInfo.Language; }
            set { LoginInfo.Language = value; }
        }

        public Config()
        {
            config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoaming);
            LoginInfo = config.GetSection("loginInfo") as LoginInfoSection;
            if (LoginInfo == null)
            {
                //Create section if it doesn't exist:
                LoginInfo = new LoginInfoSection();
                // Allows the section to be defined in the per-user file that was opened above.
                LoginInfo.SectionInformation.AllowExeDefinition = ConfigurationAllowExeDefinition.MachineToLocalUser;
                config.Sections.Add("loginInfo", LoginInfo);
            }
        }

        ~Config()
        {
            Save();
        }

        public void Save()
        {
            // Clearing through the Password setter stores the protected form of an empty string,
            // not an empty attribute.
            if (!this.SavePassword)
            {
                this.Password = ConvertToSecureString("");
            }

            // ForceSave writes the section even when nothing in it changed. Configuration save
            // errors are swallowed, so a failed write does not stop the caller.
            LoginInfo.SectionInformation.ForceSave = true;
            try
            {
                config.Save(ConfigurationSaveMode.Full);
            }
            catch (ConfigurationErrorsException)
            {
            }
        }

        public static string ConvertToUnsecureString(SecureString securePassword)
        {
            if (securePassword == null)
                throw new ArgumentNullException("securePassword");

            IntPtr unmanagedString = IntPtr.Zero;
            try
            {
                // Copies the secure contents into unmanaged memory. The finally block zeroes and
                // frees that memory even if the conversion throws.
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(securePassword);
                return Marshal.PtrToStringUni(unmanagedString);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        public static unsafe SecureString ConvertToSecureString(string password)
        {
            if (password == null)
                throw new ArgumentNullException("password");
                
            fixed (char* passwordChars = password)
            {
                var securePassword = new SecureString(passwordChars, password.Length);
                // The returned string cannot be modified afterwards.
                securePassword.MakeReadOnly();

                return securePassword;
            }
        }

        public static string EncryptString(System.Security.SecureString input)
        {
            byte[] encryptedData = System.Security.Cryptography.ProtectedData.Protect(
                    System.Text.Encoding.Unicode.GetBytes(ConvertToUnsecureString(input)),
                    entropy,
                    System.Security.Cryptography.DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedData);
        }
        public static System.Security.SecureString DecryptString(string encryptedData)
        {
            try
            {
                byte[] decryptedData = System.Security.Cryptography.ProtectedData.Unprotect(
                    Convert.FromBase64String(encryptedData),
                    entropy,
                    System.Security.Cryptography.DataProtectionScope.CurrentUser);
                return ConvertToSecureString(Encoding.Unicode.GetString(decryptedData));
            }
            catch
            {
                // Any failure, including a Base64 parse error on empty or corrupted text, gives an
                // empty, writable SecureString.
                return new SecureString();
            }
        }
    }
}
