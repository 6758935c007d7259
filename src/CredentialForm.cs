/*
 * Shows a settings dialog for user name, password, a remember-password flag, a secure-connection
 * flag and a language. The caller fills the public fields before showing the form. On Load they
 * are copied into the controls and the language list is built from Babel. The OK handler copies
 * the controls back into the same fields. Cancel has no handler, so with Cancel the fields keep
 * the values they had.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FaxSendUtility
{
    public class CredentialForm : Form
    {
        /// <summary>
        /// Read on Load, where null shows as an empty box, and overwritten by OK.
        /// </summary>
        public string Username;
        public string Password;
        public bool savePassword;
        public bool secureConnection;
        public string Language;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label lblUsername;
        private System.Windows.Forms.Label lblPassword;
        private System.Windows.Forms.TextBox usernameBox;
        private System.Windows.Forms.TextBox passwordBox;
        private System.Windows.Forms.CheckBox savePasswordBox;
        private System.Windows.Forms.Button cancelBtn;
        private System.Windows.Forms.Button okBtn;
        private System.Windows.Forms.Label lblLang;
        private System.Windows.Forms.ComboBox cmbLanguage;
        private System.Windows.Forms.CheckBox secureConnectionBox;

        public CredentialForm()
        {
            InitializeComponent();
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            Username = usernameBox.Text;
            Password = passwordBox.Text;

            savePassword = savePasswordBox.Checked;
            secureConnection = secureConnectionBox.Checked;

            ListItemData iData = cmbLanguage.SelectedItem as ListItemData;

            // With no selected item Language falls back to "hu". That happens, for example, when
            // Load found no item matching the current language.
            Language = (iData != null) ? (string)iData.ItemData : "hu";
        }

        private void CredentialForm_Load(object sender, EventArgs e)
        {
            LoadLabels();

			usernameBox.Text = (Username != null) ? Username : "";

            // A stored password is put back only when savePassword is true. With savePassword
            // false the box starts empty even if Password is set.
            passwordBox.Text = ((Password != null) && savePassword) ? Password : "";

            savePasswordBox.Checked = savePassword;
            secureConnectionBox.Checked = secureConnection;

            // Cleared first so that loading the form again does not list each language twice.
            cmbLanguage.Items.Clear();

            foreach (KeyValuePair<string, string> language in Babel.get().langList)
                cmbLanguage.Items.Add(new ListItemData(language.Value, language.Key));

            // IndexOf compares each item with currentLang. When none matches it returns -1, which
            // leaves the list with no selection.
            cmbLanguage.SelectedIndex = cmbLanguage.Items.IndexOf(Babel.get().currentLang);
        }

        /// <summary>
        /// Replaces every visible caption set in InitializeComponent with Babel text. Being public,
        /// it can be called again to refresh the captions.
        /// </summary>
        public void LoadLabels()
        {
            this.Text = Babel.Lbl("settings");

            lblUsername.Text = Babel.Lbl("username");
            lblPassword.Text = Babel.Lbl("pass");

            savePasswordBox.Text = Babel.Lbl("remember_pass");
            secureConnectionBox.Text = Babel.Lbl("secure_connection");

            lblLang.Text = Babel.Lbl("lang");

            okBtn.Text = Babel.Lbl("ok");
            cancelBtn.Text = Babel.Lbl("cancel");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CredentialForm));
            this.lblUsername = new System.Windows.Forms.Label();
            this.lblPassword = new System.Windows.Forms.Label();
            this.usernameBox = new System.Windows.Forms.TextBox();
            this.passwordBox = new System.Windows.Forms.TextBox();
            this.savePasswordBox = new System.Windows.Forms.CheckBox();
            this.cancelBtn = new System.Windows.Forms.Button();
            this.okBtn = new System.Windows.Forms.Button();
            this.lblLang = new System.Windows.Forms.Label();
            this.cmbLanguage = new System.Windows.Forms.ComboBox();
            this.secureConnectionBox = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // lblUsername
            // 
            this.lblUsername.AutoSize = true;
            this.lblUsername.Location = new System.Drawing.Point(20, 27);
            this.lblUsername.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblUsername.Name = "lblUsername";
            this.lblUsername.Size = new System.Drawing.Size(107, 17);
            this.lblUsername.TabIndex = 0;
            this.lblUsername.Text = "Felhasználónév";
            // 
            // lblPassword
            // 
            this.lblPassword.AutoSize = true;
            this.lblPassword.Location = new System.Drawing.Point(20, 62);
            this.lblPassword.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblPassword.Name = "lblPassword";
            this.lblPassword.Size = new System.Drawing.Size(48, 17);
            this.lblPassword.TabIndex = 1;
            this.lblPassword.Text = "Jelszó";
            // 
            // usernameBox
            // 
            this.usernameBox.Location = new System.Drawing.Point(192, 23);
            this.usernameBox.Margin = new System.Windows.Forms.Padding(4);
            this.usernameBox.Name = "usernameBox";
            this.usernameBox.Size = new System.Drawing.Size(213, 22);
            this.usernameBox.TabIndex = 2;
            // 
            // passwordBox
            // 
            this.passwordBox.Location = new System.Drawing.Point(192, 59);
            this.passwordBox.Margin = new System.Windows.Forms.Padding(4);
            this.passwordBox.Name = "passwordBox";
            this.passwordBox.Size = new System.Drawing.Size(213, 22);
            this.passwordBox.TabIndex = 3;
            this.passwordBox.UseSystemPasswordChar = true;
            // 
            // savePasswordBox
            // 
            this.savePasswordBox.AutoSize = true;
            this.savePasswordBox.Location = new System.Drawing.Point(192, 91);
            this.savePasswordBox.Margin = new System.Windows.Forms.Padding(4);
            this.savePasswordBox.Name = "savePasswordBox";
            this.savePasswordBox.Size = new System.Drawing.Size(157, 21);
            this.savePasswordBox.TabIndex = 4;
            this.savePasswordBox.Text = "Jelszó megjegyzése";
            this.savePasswordBox.UseVisualStyleBackColor = true;
            // 
            // cancelBtn
            // 
            this.cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelBtn.Location = new System.Drawing.Point(301, 195);
            this.cancelBtn.Margin = new System.Windows.Forms.Padding(4);
            this.cancelBtn.Name = "cancelBtn";
            this.cancelBtn.Size = new System.Drawing.Size(104, 34);
            this.cancelBtn.TabIndex = 6;
            this.cancelBtn.Text = "Mégse";
            this.cancelBtn.UseVisualStyleBackColor = true;
            // 
            // okBtn
            // 
            this.okBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okBtn.Location = new System.Drawing.Point(192, 195);
            this.okBtn.Margin = new System.Windows.Forms.Padding(4);
            this.okBtn.Name = "okBtn";
            this.okBtn.Size = new System.Drawing.Size(104, 34);
            this.okBtn.TabIndex = 5;
            this.okBtn.Text = "Rendben";
            this.okBtn.UseVisualStyleBackColor = true;
            this.okBtn.Click += new System.EventHandler(this.okBtn_Click);
            // 
            // lblLang
            // 
            this.lblLang.AutoSize = true;
            this.lblLang.Location = new System.Drawing.Point(20, 153);
            this.lblLang.Name = "lblLang";
            this.lblLang.Size = new System.Drawing.Size(54, 17);
            this.lblLang.TabIndex = 7;
            this.lblLang.Text = "lblLang";
            // 
            // cmbLanguage
            // 
            this.cmbLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLanguage.FormattingEnabled = true;
            this.cmbLanguage.Location = new System.Drawing.Point(192, 150);
            this.cmbLanguage.Name = "cmbLanguage";
            this.cmbLanguage.Size = new System.Drawing.Size(213, 24);
            this.cmbLanguage.TabIndex = 8;
            // 
            // secureConnectionBox
            // 
            this.secureConnectionBox.AutoSize = true;
            this.secureConnectionBox.Location = new System.Drawing.Point(192, 120);
            this.secureConnectionBox.Margin = new System.Windows.Forms.Padding(4);
            this.secureConnectionBox.Name = "secureConnectionBox";
            this.secureConnectionBox.Size = new System.Drawing.Size(171, 21);
            this.secureConnectionBox.TabIndex = 9;
            this.secureConnectionBox.Text = "Biztonságos kapcsolat";
            this.secureConnectionBox.UseVisualStyleBackColor = true;
            // 
            // CredentialForm
            // 
            this.AcceptButton = this.okBtn;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelBtn;
            this.ClientSize = new System.Drawing.Size(423, 239);
            this.Controls.Add(this.secureConnectionBox);
            this.Controls.Add(this.cmbLanguage);
            this.Controls.Add(this.lblLang);
            this.Controls.Add(this.okBtn);
            this.Controls.Add(this.cancelBtn);
            this.Controls.Add(this.savePasswordBox);
            this.Controls.Add(this.passwordBox);
            this.Controls.Add(this.usernameBox);
            this.Controls.Add(this.lblPassword);
            this.Controls.Add(this.lblUsername);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CredentialForm";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Felhasználónév és jelszó";
            this.Load += new System.EventHandler(this.CredentialForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
