/*
 * Dialog that asks where test mails go. Send trims the text and checks it with the owning config
 * form's IsValidEmail. A valid address closes the dialog and hands the address to the owner's
 * CheckAllEmailAddresses. Cancel and Escape close without sending.
 */
using System.Windows.Forms;

namespace BraroRia.ProjectTracking.ProjectTrackingConfig
{
	/// <summary>
	/// Asks for the address the test mails go to. A valid address closes the dialog and has the
	/// wizard send one test mail from each notification account to it.
	/// </summary>
	public class EmailAddressTo : System.Windows.Forms.Form
	{
		#region Members
		private ProjectTrackingConfig _owner;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox txtEmailTo;
		private System.Windows.Forms.Button btnSend;
		private System.Windows.Forms.Button btnClose;
		#endregion

		#region Constructor
		public EmailAddressTo(ProjectTrackingConfig owner)
		{
			InitializeComponent();
			// _owner keeps the typed form for the two calls, while Owner keeps the dialog in front
			// of the config window.
			_owner = owner;
			this.Owner = owner;
		}
		#endregion

		#region Methods
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.txtEmailTo = new System.Windows.Forms.TextBox();
			this.btnSend = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(272, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Send test e-mails &to:";
			this.label1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
			// 
			// txtEmailTo
			// 
			this.txtEmailTo.BackColor = System.Drawing.Color.White;
			this.txtEmailTo.Location = new System.Drawing.Point(8, 24);
			this.txtEmailTo.Name = "txtEmailTo";
			this.txtEmailTo.Size = new System.Drawing.Size(272, 20);
			this.txtEmailTo.TabIndex = 1;
			this.txtEmailTo.Text = "";
			// 
			// btnSend
			// 
			this.btnSend.Location = new System.Drawing.Point(128, 56);
			this.btnSend.Name = "btnSend";
			this.btnSend.Size = new System.Drawing.Size(72, 24);
			this.btnSend.TabIndex = 2;
			this.btnSend.Text = "&Send";
			this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
			// 
			// btnClose
			// 
			this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnClose.Location = new System.Drawing.Point(208, 56);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(72, 24);
			this.btnClose.TabIndex = 3;
			this.btnClose.Text = "&Cancel";
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// EmailAddressTo
			// 
			this.AcceptButton = this.btnSend;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.btnClose;
			this.ClientSize = new System.Drawing.Size(288, 88);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.txtEmailTo);
			this.Controls.Add(this.btnSend);
			this.Controls.Add(this.btnClose);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EmailAddressTo";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Test email";
			this.ResumeLayout(false);
		}
		#endregion

		#region Event Handlers
		private void btnSend_Click(object sender, System.EventArgs e)
		{
			string to = txtEmailTo.Text.Trim();
			// A blank or invalid entry keeps the dialog open with its text selected for retyping.
			if (!_owner.IsValidEmail(to))
			{
				MessageBox.Show(this, "Must specify valid email address", this.Text);
				txtEmailTo.Focus();
				txtEmailTo.SelectAll();
				return;
			}
			this.Close();
			_owner.CheckAllEmailAddresses(to);
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}
		#endregion
	}
}
