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
		protected TextBox tbDeployURL;
		protected CheckBox chkReceiveNotifications;
		protected Label lblError;
		protected Button btnOk, btnCancel;

		protected override string GetPageName() { return "Deploy Setup"; }

		override protected void OnInit(EventArgs e)
		{
			btnOk.Click += new EventHandler(btnOk_Click);
			btnCancel.Click += new EventHandler(btnCancel_Click);
			Load += new EventHandler(Page_Load);
			base.OnInit(e);
		}

		private SqlProcedure Procedure(string name)
		{
			SqlProcedure proc = new SqlProcedure(name);
			proc.AddParameter("@ProjectId", SqlDbType.Int, int.Parse(Request["ProjectId"]));
			proc.AddParameter("@UserId", SqlDbType.Int, SourceControl.CurrentUser.UserId);
			return proc;
		}

		private void Page_Load(object sender, EventArgs e)
		{
			if (IsPostBack) return;
			DataTable deploy = new DataTable();
			Procedure("sp_scGetDeploy").FillDataTable(deploy);
			if (deploy.Rows.Count == 0) return;
			tbDeployURL.Text = deploy.Rows[0]["DeployURL"].ToString().Trim();
			chkReceiveNotifications.Checked = Convert.ToBoolean(deploy.Rows[0]["ReceiveNotifications"]);
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			if (!IsValid) return;
			SqlProcedure proc = Procedure("sp_scDeployUpdate");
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

		private void btnCancel_Click(object sender, EventArgs e)
		{
			NavigateBack();
		}
	}
}
