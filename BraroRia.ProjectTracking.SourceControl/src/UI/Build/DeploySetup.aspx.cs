namespace BraroRia.ProjectTracking.SourceControl.UI.Build
{
	using System;
	using System.Data;
	using System.Data.SqlClient;
	using System.Web.UI.WebControls;
	using BraroRia.ProjectTracking.Common.Data;
	using BraroRia.ProjectTracking.SourceControl.Templates;

	/// <summary>
	/// The user's deploy folder for the project ?ProjectId=: shown from sp_scGetDeploy, stored
	/// with sp_scDeployUpdate (as DeployFromClient's adapter names them), then back.
	/// </summary>
	public class DeploySetup : scPage
	{
		protected System.Web.UI.WebControls.TextBox tbDeployURL;
		protected System.Web.UI.WebControls.CheckBox chkReceiveNotifications;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Button btnCancel;

		protected override string GetPageName()
		{
			return "Deploy Setup";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if (IsPostBack) return;
			DataTable deploy = new DataTable();
			SqlProcedure proc = Procedure("sp_scGetDeploy");
			proc.AddParameter("@ProjectId", SqlDbType.Int, int.Parse(Request["ProjectId"]));
			proc.FillDataTable(deploy);
			if (deploy.Rows.Count == 0) return;
			tbDeployURL.Text = deploy.Rows[0]["DeployURL"].ToString().Trim();
			chkReceiveNotifications.Checked = Convert.ToBoolean(deploy.Rows[0]["ReceiveNotifications"]);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			if (!IsValid) return;
			SqlProcedure proc = Procedure("sp_scDeployUpdate");
			proc.AddParameter("@ProjectId", SqlDbType.Int, int.Parse(Request["ProjectId"]));
			proc.AddParameter("@DeployURI", SqlDbType.NChar, tbDeployURL.Text.Trim(), 2000);
			proc.AddParameter("@ReceiveNotifications", SqlDbType.Bit, chkReceiveNotifications.Checked);
			SqlParameter rv = new SqlParameter("@RETURN_VALUE", SqlDbType.Int);
			rv.Direction = ParameterDirection.ReturnValue;
			proc.AddParameter(rv);
			proc.ExecuteNonQuery();
			if ((int)rv.Value != 0)
				lblError.Text = "Couldn't save the deploy folder.";
			else
				NavigateBack();
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
	}
}
