/*
 * Lets the user rename the currently selected source-control folder. On the first load a stored
 * procedure looks up the folder's name and puts it in the text box; if the lookup fails, the error
 * is shown and the input controls are hidden. OK calls the rename procedure and goes back to the
 * previous page only when a row changed. Cancel just goes back.
 */
namespace BraroRia.ProjectTracking.SourceControl.UI.Folder {
	using System;
	using System.Data;
	using System.Data.SqlClient;

	public class Rename : BraroRia.ProjectTracking.SourceControl.Templates.scPage {
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Label lblName;
		protected System.Web.UI.WebControls.TextBox tbName;
		protected System.Web.UI.HtmlControls.HtmlForm frm;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.RequiredFieldValidator RequiredFieldValidator1;
		protected System.Web.UI.WebControls.Button btnCancel;

		protected override string GetPageName() { return @"Rename Folder";	}

		private void Page_Load(object sender, System.EventArgs e) {
			if (!IsPostBack) {
				try {
					dbc.Open();
					SqlCommand cmd=new SqlCommand("sp_scGetFolderName",dbc);
					cmd.CommandType=CommandType.StoredProcedure;
					cmd.Parameters.Add(new SqlParameter("@FolderId",SqlDbType.Int)).Value=SourceControl.CurrentFolder;
					object oFolderName=cmd.ExecuteScalar();
					// A null result means no name was found for the current folder; throwing sends
					// this case to the catch below, so its message is shown like any other
					// failure.
					if (oFolderName==null)
						throw new Exception("Make sure that a non-root folder is selected, then try again.");
					tbName.Text=(string)oFolderName;
				}
				catch(Exception ex){
					lblError.Text=ex.Message;
					lblError.Visible=true;
					btnOk.Visible=lblName.Visible=tbName.Visible=false;
				}
				finally {
					dbc.Close();
				}
			}
		}

		protected override void OnInit(EventArgs e) {
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.dbc = new System.Data.SqlClient.SqlConnection();
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			// 
			// dbc
			// 
			this.dbc.ConnectionString = ((System.String)(configurationAppSettings.GetValue("ConnectionString",typeof(System.String))));
			this.Load += new System.EventHandler(this.Page_Load);
		}

		private void btnOk_Click(object sender, System.EventArgs e) {
			int iRecAff=-1;
			// This default message is set first so that a rename which changes no rows and throws
			// nothing still shows an explanation.
			lblError.Text="Can't update project data because unexpected error occurred.";
			try {
				SqlCommand cmd=new SqlCommand("sp_scFolderRename",dbc);
				cmd.CommandType=CommandType.StoredProcedure;
				cmd.Parameters.Add(new SqlParameter("@IdFolder",SqlDbType.Int)).Value=SourceControl.CurrentFolder;
				cmd.Parameters.Add(new SqlParameter("@newName",SqlDbType.NVarChar,30)).Value=tbName.Text;
				dbc.Open();
				iRecAff=cmd.ExecuteNonQuery();
			}
			catch(Exception ex){
				lblError.Text=ex.Message;
			}
			finally {
				dbc.Close();
			}
			// iRecAff stays -1 after an exception and is 0 when no row matched, so both cases keep
			// the page open with the error label.
			if (iRecAff>0) {
				NavigateBack();
			}
			else {
				lblError.Visible=true;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e) {
			NavigateBack();
		}
	}
}//namespace
