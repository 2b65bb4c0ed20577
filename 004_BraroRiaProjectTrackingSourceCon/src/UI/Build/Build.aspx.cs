namespace BraroRia.ProjectTracking.SourceControl.UI.Build
{
	using System;
	using System.Data;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using BraroRia.ProjectTracking.Common.Data;
	using BraroRia.ProjectTracking.SourceControl.Templates;

	/// <summary>
	/// Runs the build ?BuildId= through the client component (script btnOk_onclick): Build() gets the
	/// build command and folder, the download and upload URLs and the build's file revisions
	/// (sp_scGetBuild), and uploads the output to Client/Upload.aspx; then back. Get.aspx uses
	/// the same data for the output files. A row's id is "-1&amp;RevisionId=n" (see Deploy).
	/// </summary>
	public class Build : scPage
	{
		protected Label lblError;
		protected HtmlInputButton btnOk;
		protected Button btnOkSrv, btnBack;
		protected DataGrid dgFiles;
		protected DataSet dsBuild = new DataSet(), dsFiles = new DataSet();

		protected override string GetPageName() { return "Build"; }

		protected DataRow Row { get { return dsBuild.Tables[0].Rows[0]; } }
		protected string Folder { get { return Row["BuildFolder"].ToString().TrimEnd('\\', '/'); } }
		protected string UploadQuery
		{
			get { return "?UserId=" + SourceControl.CurrentUser.UserId + "&BuildId=" + Row["IdBuild"] + "&BuildFolder=" + Server.UrlEncode(Folder); }
		}

		override protected void OnInit(EventArgs e)
		{
			btnOkSrv.Click += new EventHandler(Back);
			btnBack.Click += new EventHandler(Back);
			Load += new EventHandler(Page_Load);
			base.OnInit(e);
		}

		private void Page_Load(object sender, EventArgs e)
		{
			btnOk.Attributes["onclick"] = "if (btnOk_onclick()) " + GetPostBackEventReference(btnOkSrv, "");
			if (IsPostBack) return;
			SqlProcedure proc = new SqlProcedure("sp_scBuildGet");
			proc.AddParameter("@BuildId", SqlDbType.Int, int.Parse(Request["BuildId"]));
			proc.FillDataset(dsBuild);
			proc = new SqlProcedure("sp_scGetBuild");
			proc.AddParameter("@UserId", SqlDbType.Int, SourceControl.CurrentUser.UserId);
			proc.AddParameter("@BuildId", SqlDbType.Int, int.Parse(Request["BuildId"]));
			proc.AddParameter("@RelativePath", SqlDbType.Bit, true);
			proc.FillDataset(dsFiles);
			if (dsBuild.Tables[0].Rows.Count == 0 || dsFiles.Tables[dgFiles.DataMember].Rows.Count == 0)
			{
				lblError.Text = dsBuild.Tables[0].Rows.Count == 0 ? "Please select a build first." : "The build has no " + (dgFiles.DataMember == "Table" ? "files." : "output files.");
				btnOk.Visible = false;
				return;
			}
			DataBind();
		}

		/// <summary>The component has done its part (btnOkSrv), or the user goes back.</summary>
		private void Back(object sender, EventArgs e)
		{
			NavigateBack();
		}
	}
}
