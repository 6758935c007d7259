namespace FaxSendUtility
{
    partial class SendFax
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SendFax));
            this.faxNumberTxt = new System.Windows.Forms.TextBox();
            this.faxboxesCmb = new System.Windows.Forms.ComboBox();
            this.settingsBtn = new System.Windows.Forms.Button();
            this.exitBtn = new System.Windows.Forms.Button();
            this.logoBox = new System.Windows.Forms.PictureBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.connBtn = new System.Windows.Forms.ToolStripButton();
            this.saveFaxBtn = new System.Windows.Forms.ToolStripButton();
            this.sendBtn = new System.Windows.Forms.Button();
            this.saveFaxDlg = new System.Windows.Forms.SaveFileDialog();
            this.messageLbl = new System.Windows.Forms.Label();
            this.statusImg = new System.Windows.Forms.PictureBox();
            this.lblFaxnum = new System.Windows.Forms.Label();
            this.lblDstFaxnum = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.logoBox)).BeginInit();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusImg)).BeginInit();
            this.SuspendLayout();
            // 
            // faxNumberTxt
            // 
            this.faxNumberTxt.Location = new System.Drawing.Point(207, 206);
            this.faxNumberTxt.Margin = new System.Windows.Forms.Padding(4);
            this.faxNumberTxt.MaxLength = 30;
            this.faxNumberTxt.Name = "faxNumberTxt";
            this.faxNumberTxt.Size = new System.Drawing.Size(200, 22);
            this.faxNumberTxt.TabIndex = 1;
            this.faxNumberTxt.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.faxNumberTxt_KeyPress);
            // 
            // faxboxesCmb
            // 
            this.faxboxesCmb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.faxboxesCmb.FormattingEnabled = true;
            this.faxboxesCmb.Location = new System.Drawing.Point(207, 172);
            this.faxboxesCmb.Margin = new System.Windows.Forms.Padding(4);
            this.faxboxesCmb.Name = "faxboxesCmb";
            this.faxboxesCmb.Size = new System.Drawing.Size(200, 24);
            this.faxboxesCmb.TabIndex = 0;
            this.faxboxesCmb.SelectedIndexChanged += new System.EventHandler(this.faxboxesCmb_SelectedIndexChanged);
            // 
            // settingsBtn
            // 
            this.settingsBtn.Location = new System.Drawing.Point(9, 247);
            this.settingsBtn.Margin = new System.Windows.Forms.Padding(4);
            this.settingsBtn.Name = "settingsBtn";
            this.settingsBtn.Size = new System.Drawing.Size(189, 28);
            this.settingsBtn.TabIndex = 3;
            this.settingsBtn.Text = "Beállítások";
            this.settingsBtn.UseVisualStyleBackColor = true;
            this.settingsBtn.Click += new System.EventHandler(this.settingsBtn_Click);
            // 
            // exitBtn
            // 
            this.exitBtn.Location = new System.Drawing.Point(9, 283);
            this.exitBtn.Margin = new System.Windows.Forms.Padding(4);
            this.exitBtn.Name = "exitBtn";
            this.exitBtn.Size = new System.Drawing.Size(189, 41);
            this.exitBtn.TabIndex = 4;
            this.exitBtn.Text = "Kilépés";
            this.exitBtn.UseVisualStyleBackColor = true;
            this.exitBtn.Click += new System.EventHandler(this.exitBtn_Click);
            // 
            // logoBox
            // 
            this.logoBox.Location = new System.Drawing.Point(9, 34);
            this.logoBox.Margin = new System.Windows.Forms.Padding(4);
            this.logoBox.Name = "logoBox";
            this.logoBox.Size = new System.Drawing.Size(399, 69);
            this.logoBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.logoBox.TabIndex = 4;
            this.logoBox.TabStop = false;
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(18, 18);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.connBtn,
            this.saveFaxBtn});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(416, 27);
            this.toolStrip1.TabIndex = 5;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // connBtn
            // 
            this.connBtn.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.connBtn.Image = global::FaxSendUtility.Properties.Resources.im_load;
            this.connBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.connBtn.Name = "connBtn";
            this.connBtn.Size = new System.Drawing.Size(124, 24);
            this.connBtn.Text = "Kapcsolódás...";
            this.connBtn.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.connBtn.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.connBtn.Click += new System.EventHandler(this.connBtn_Click);
            // 
            // saveFaxBtn
            // 
            this.saveFaxBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.saveFaxBtn.Image = ((System.Drawing.Image)(resources.GetObject("saveFaxBtn.Image")));
            this.saveFaxBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.saveFaxBtn.Name = "saveFaxBtn";
            this.saveFaxBtn.Size = new System.Drawing.Size(61, 24);
            this.saveFaxBtn.Text = "Mentés";
            this.saveFaxBtn.Visible = false;
            this.saveFaxBtn.Click += new System.EventHandler(this.saveFaxBtn_Click);
            // 
            // sendBtn
            // 
            this.sendBtn.Location = new System.Drawing.Point(207, 283);
            this.sendBtn.Margin = new System.Windows.Forms.Padding(4);
            this.sendBtn.Name = "sendBtn";
            this.sendBtn.Size = new System.Drawing.Size(201, 41);
            this.sendBtn.TabIndex = 2;
            this.sendBtn.Text = "Küldés";
            this.sendBtn.UseVisualStyleBackColor = true;
            this.sendBtn.Click += new System.EventHandler(this.sendBtn_Click);
            // 
            // saveFaxDlg
            // 
            this.saveFaxDlg.DefaultExt = "*.tif";
            this.saveFaxDlg.Filter = "Fax TIFF|*.tif";
            this.saveFaxDlg.InitialDirectory = "%Desktop%";
            // 
            // messageLbl
            // 
            this.messageLbl.Location = new System.Drawing.Point(9, 107);
            this.messageLbl.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.messageLbl.Name = "messageLbl";
            this.messageLbl.Size = new System.Drawing.Size(341, 53);
            this.messageLbl.TabIndex = 7;
            this.messageLbl.Text = "A faxüzenet küldéséhez kérem írja be a fax számot";
            this.messageLbl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // statusImg
            // 
            this.statusImg.Location = new System.Drawing.Point(379, 121);
            this.statusImg.Margin = new System.Windows.Forms.Padding(4);
            this.statusImg.Name = "statusImg";
            this.statusImg.Size = new System.Drawing.Size(29, 27);
            this.statusImg.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.statusImg.TabIndex = 8;
            this.statusImg.TabStop = false;
            // 
            // lblFaxnum
            // 
            this.lblFaxnum.AutoSize = true;
            this.lblFaxnum.Location = new System.Drawing.Point(16, 176);
            this.lblFaxnum.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblFaxnum.Name = "lblFaxnum";
            this.lblFaxnum.Size = new System.Drawing.Size(97, 17);
            this.lblFaxnum.TabIndex = 9;
            this.lblFaxnum.Text = "Faxfiók száma";
            // 
            // lblDstFaxnum
            // 
            this.lblDstFaxnum.AutoSize = true;
            this.lblDstFaxnum.Location = new System.Drawing.Point(16, 209);
            this.lblDstFaxnum.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblDstFaxnum.Name = "lblDstFaxnum";
            this.lblDstFaxnum.Size = new System.Drawing.Size(98, 17);
            this.lblDstFaxnum.TabIndex = 10;
            this.lblDstFaxnum.Text = "A cél fax szám";
            // 
            // SendFax
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(416, 334);
            this.Controls.Add(this.lblDstFaxnum);
            this.Controls.Add(this.lblFaxnum);
            this.Controls.Add(this.statusImg);
            this.Controls.Add(this.messageLbl);
            this.Controls.Add(this.sendBtn);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.logoBox);
            this.Controls.Add(this.exitBtn);
            this.Controls.Add(this.settingsBtn);
            this.Controls.Add(this.faxboxesCmb);
            this.Controls.Add(this.faxNumberTxt);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.Name = "SendFax";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Obriren nyomtató driver";
            this.Load += new System.EventHandler(this.SendFax_Load);
            ((System.ComponentModel.ISupportInitialize)(this.logoBox)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.statusImg)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.TextBox faxNumberTxt;
        private System.Windows.Forms.ComboBox faxboxesCmb;
        private System.Windows.Forms.Button settingsBtn;
        private System.Windows.Forms.Button exitBtn;
        private System.Windows.Forms.PictureBox logoBox;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton connBtn;
        private System.Windows.Forms.Button sendBtn;
        private System.Windows.Forms.ToolStripButton saveFaxBtn;
        private System.Windows.Forms.SaveFileDialog saveFaxDlg;
        private System.Windows.Forms.Label messageLbl;
        private System.Windows.Forms.PictureBox statusImg;
        private System.Windows.Forms.Label lblFaxnum;
        private System.Windows.Forms.Label lblDstFaxnum;
    }
}
