namespace BraroRia.ProjectTracking.SourceControl.UI.Project
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using BraroRia.ProjectTracking.Common.Data;
	using BraroRia.ProjectTracking.SourceControl.Templates;

	/// <summary>
	/// The user's local working folder for the project ?IdProject=: shown from
	/// sp_scUserProjectPathGet, stored with sp_scUserProjectPathInsert, then back.
	/// </summary>
	public class SetLocalFolder : scPage
	{
		protected TextBox tbRootPath;
		protected Label lblError;
		protected Button btnOk, btnCancel;

		protected override string GetPageName() { return "Set Local Folder"; }

		private int ProjectId { get { return int.Parse(Request["IdProject"]); } }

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
			proc.AddParameter("@UserId", SqlDbType.Int, SourceControl.CurrentUser.UserId);
			proc.AddParameter("@ProjectId", SqlDbType.Int, ProjectId);
			return proc;
		}

		private void Page_Load(object sender, EventArgs e)
		{
			if (IsPostBack) return;
			DataTable path = new DataTable();
			Procedure("sp_scUserProjectPathGet").FillDataTable(path);
			if (path.Rows.Count > 0) tbRootPath.Text = path.Rows[0]["RootPath"].ToString().Trim();
		}

		private void btnOk_Click(object sender, EventArgs e)
		{
			if (!IsValid || tbRootPath.Text.Trim().Length == 0) return;
			SqlProcedure proc = Procedure("sp_scUserProjectPathInsert");
			proc.AddParameter("@RootPath", SqlDbType.NVarChar, tbRootPath.Text.Trim(), 200);
			try
			{
				proc.ExecuteNonQuery();
			}
			catch (Exception ex)
			{
				lblError.Text = ex.Message;
				return;
			}
			NavigateBack();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			NavigateBack();
		}
	}
}
