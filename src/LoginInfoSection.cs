/*
 * Declares the loginInfo configuration section that Config reads and writes. It has six
 * attributes, and each property maps to the base indexer under its own name. When an attribute is
 * absent from the file, its declared default is returned.
 */
using System.Configuration;
using System.Windows.Forms;

namespace FaxSendUtility
{
    public class LoginInfoSection : ConfigurationSection
    {
        /// <summary>
        /// Required with an empty default, so a newly created section starts with an empty user
        /// name.
        /// </summary>
        [ConfigurationProperty("Username", DefaultValue = "", IsRequired = true, IsKey = true)]
        public string Username
        {
            get
            {
                return ((string)(base["Username"]));
            }
            set
            {
                base["Username"] = value;
            }
        }

        /// <summary>
        /// Config writes the Base64 text from EncryptString here, not the plain password.
        /// </summary>
        [ConfigurationProperty("Password", DefaultValue = "", IsRequired = false, IsKey = true)]
        public string Password
        {
            get
            {
                return ((string)(base["Password"]));
            }
            set
            {
                base["Password"] = value;
            }
        }

        /// <summary>
        /// Defaults to true, so a new section keeps the password until the user turns this off;
        /// Config.Save checks this flag before writing.
        /// </summary>
        [ConfigurationProperty("SavePassword", DefaultValue = true, IsRequired = true, IsKey = true)]
        public bool SavePassword
        {
            get
            {
                return ((bool)(base["SavePassword"]));
            }
            set
            {
                base["SavePassword"] = value;
            }
        }

        /// <summary>
        /// Defaults to true for a new section.
        /// </summary>
        [ConfigurationProperty("SecureConnection", DefaultValue = true, IsRequired = true, IsKey = true)]
        public bool SecureConnection
        {
            get
            {
                return ((bool)(base["SecureConnection"]));
            }
            set
            {
                base["SecureConnection"] = value;
            }
        }

        [ConfigurationProperty("DefaultFaxbox", DefaultValue = "", IsRequired = false, IsKey = true)]
        public string DefaultFaxbox
        {
            get
            {
                return ((string)(base["DefaultFaxbox"]));
            }
            set
            {
                base["DefaultFaxbox"] = value;
            }
        }

        [ConfigurationProperty("Language", DefaultValue = null, IsRequired = false, IsKey = true)]
        public string Language
        {
            get
            {
                return ((string)(base["Language"]));
            }
            set
            {
                base["Language"] = value;
            }
        }
    }
}
