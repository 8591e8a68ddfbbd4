/*
 * Dialog for editing an item count: on load it puts Value into the spinner, and only the OK button
 * copies the chosen number back into Value and closes. Closing any other way leaves Value
 * unchanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Gatherbook
{
	public class CountEdit : System.Windows.Forms.Form
	{
		private System.Windows.Forms.NumericUpDown spinCount;
		public System.Windows.Forms.Label lblCount;
		private System.Windows.Forms.Button btnOK;
		/// <summary>
		/// The caller must set this to a number between the spinner's minimum of 1 and its default
		/// maximum of 100 before the form loads, because CountEditLoad assigns it straight to the
		/// spinner.
		/// </summary>
		public	int		Value = -1;
		public	MainForm Mummy = null;
		
		public CountEdit() {
			//
			// The InitializeComponent() call is required for Windows Forms designer support.
			//
			InitializeComponent();
		}
	
		#region Windows Forms Designer generated code
		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the method contents inside the source code editor. The Forms designer might
		/// not be able to load this method if it was changed manually.
		/// </summary>
		private void InitializeComponent()
		{
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CountEdit));
			this.spinCount = new System.Windows.Forms.NumericUpDown();
			this.lblCount = new System.Windows.Forms.Label();
			this.btnOK = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.spinCount)).BeginInit();
			this.SuspendLayout();
			// 
			// spinCount
			// 
			this.spinCount.Location = new System.Drawing.Point(208, 12);
			this.spinCount.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.spinCount.Name = "spinCount";
			this.spinCount.Size = new System.Drawing.Size(56, 20);
			this.spinCount.TabIndex = 1;
			this.spinCount.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			// 
			// lblCount
			// 
			this.lblCount.Location = new System.Drawing.Point(8, 16);
			this.lblCount.Name = "lblCount";
			this.lblCount.Size = new System.Drawing.Size(192, 16);
			this.lblCount.TabIndex = 0;
			this.lblCount.Text = "How many items are at this location?";
			// 
			// btnOK
			// 
			this.btnOK.Location = new System.Drawing.Point(192, 48);
			this.btnOK.Name = "btnOK";
			this.btnOK.TabIndex = 2;
			this.btnOK.Text = "OK";
			this.btnOK.Click += new System.EventHandler(this.BtnOKClick);
			// 
			// CountEdit
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(280, 86);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.spinCount);
			this.Controls.Add(this.lblCount);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "CountEdit";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Edit item count:";
			this.Load += new System.EventHandler(this.CountEditLoad);
			((System.ComponentModel.ISupportInitialize)(this.spinCount)).EndInit();
			this.ResumeLayout(false);
		}
		#endregion
		void BtnOKClick(object sender, EventArgs e)
		{
			Value = (int)spinCount.Value;
			Close();
		}
		
		void CountEditLoad(object sender, EventArgs e)
		{
			spinCount.Value = Value;
		}
	}
}
