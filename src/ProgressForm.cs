/*
 * A small progress window that other threads can drive. Each setter checks InvokeRequired and, off
 * the UI thread, calls itself again through Control.Invoke, which waits until the UI thread has
 * applied the change. Kill closes and disposes the window the same way.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FaxSendUtility
{
    public class ProgressForm : Form
    {
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ProgressBar readPgs;
        private System.Windows.Forms.Label commentLbl;

        public ProgressForm()
        {
            InitializeComponent();
        }

        private delegate void intDelegate(Int32 s);
        /// <summary>
        /// Values later given to SetVal and IncVal must stay between the bar's Minimum, 0 by
        /// default, and this maximum, because ProgressBar rejects values outside that range.
        /// </summary>
        public void SetMaxVal(Int32 max)
        {
            if (readPgs.InvokeRequired)
            {
                intDelegate d = new intDelegate(SetMaxVal);
                readPgs.Invoke(d, max);
            }
            else
                readPgs.Maximum = max;
        }
        public void SetVal(Int32 val)
        {
            if (readPgs.InvokeRequired)
            {
                intDelegate d = new intDelegate(SetVal);
                readPgs.Invoke(d, val);
            }
            else
                readPgs.Value = val;
        }

        /// <summary>
        /// Adds to the current value. With Maximum 10 and Value 8, IncVal(2) reaches exactly 10.
        /// </summary>
        public void IncVal(Int32 val)
        {
            if (readPgs.InvokeRequired)
            {
                intDelegate d = new intDelegate(IncVal);
                readPgs.Invoke(d, val);
            }
            else
                readPgs.Value += val;
        }

        delegate void stringDelegate(String s);
        public void SetComment(String comm)
        {
            if (commentLbl.InvokeRequired)
            {
                stringDelegate d = new stringDelegate(SetComment);
                commentLbl.Invoke(d, comm);
            }
            else
                commentLbl.Text = comm;
        }

        delegate void voidDelegate();

        /// <summary>
        /// Marshalled to the UI thread like the setters. After it returns the form is disposed and
        /// cannot be shown again.
        /// </summary>
        public void Kill()
        {
            if (this.InvokeRequired)
            {
                voidDelegate d = new voidDelegate(Kill);
                this.Invoke(d);
            }
            else
            {
                Close();
                base.Dispose();
            }
        }

        private void ProgressForm_Load(object sender, EventArgs e)
        {
            LoadLabels();
        }

        public void LoadLabels()
        {
            // Replaces the caption set in InitializeComponent with the Babel text when the form
            // loads.
            this.Text = Babel.Lbl("proc_doc");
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            this.readPgs = new System.Windows.Forms.ProgressBar();
            this.commentLbl = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // readPgs
            // 
            this.readPgs.Location = new System.Drawing.Point(12, 28);
            this.readPgs.Name = "readPgs";
            this.readPgs.Size = new System.Drawing.Size(483, 25);
            this.readPgs.Step = 1;
            this.readPgs.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.readPgs.TabIndex = 0;
            this.readPgs.UseWaitCursor = true;
            // 
            // commentLbl
            // 
            this.commentLbl.Location = new System.Drawing.Point(168, 9);
            this.commentLbl.Name = "commentLbl";
            this.commentLbl.Size = new System.Drawing.Size(170, 16);
            this.commentLbl.TabIndex = 1;
            this.commentLbl.Text = "1. oldal";
            this.commentLbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.commentLbl.UseWaitCursor = true;
            // 
            // ProgressForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(507, 65);
            this.Controls.Add(this.commentLbl);
            this.Controls.Add(this.readPgs);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Dokumentum feldolgozása";
            this.UseWaitCursor = true;
            this.Load += new System.EventHandler(this.ProgressForm_Load);
            this.ResumeLayout(false);
        }
    }
}
