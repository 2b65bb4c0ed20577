/*
 * User control that lists the attachments of one task and serves a chosen attachment as a
 * download. On the first request it binds DataGrid1 from sp_tmTaskAttachmentSelect for TaskId. The
 * download button posts back the attachment id, content type and file name in hidden inputs. The
 * server first looks up that attachment's project and requires the ViewAttach right on it. It then
 * reads the file bytes with sp_tmTaskAttachmentSelectSingle and writes them as the whole response.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Configuration;

using BraroRia.ProjectTracking.Common;

namespace BraroRia.ProjectTracking.TaskControl.Tasks.Controls
{
	/// <summary>
	///		Summary description for AttachmentOverview.
	/// </summary>
	public class AttachmentOverview : System.Web.UI.UserControl
	{
		protected System.Web.UI.WebControls.DataGrid DataGrid1;
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		protected System.Data.SqlClient.SqlDataAdapter daGetTaskAttachments;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Web.UI.HtmlControls.HtmlInputButton btnDownload;
		/// <summary>
		/// These hidden inputs are posted back from the browser, and the download handler uses
		/// their values as posted.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hTaskAttachmentID;
		
		protected System.Web.UI.HtmlControls.HtmlInputHidden hContentType;
		protected System.Web.UI.HtmlControls.HtmlInputHidden hFileName;

		/// <summary>
		/// This is a plain field, not view state, so it is 0 on postbacks unless the host sets it
		/// again; it is read only while binding.
		/// </summary>
		private int _TaskId;
		public int TaskId
		{
			get {return _TaskId;}
			set {_TaskId = value;}
		}

		public bool HasData
		{
			get
			{
				return DataGrid1.Items.Count > 0;
			}
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			lblError.Visible = false;

			if(!IsPostBack)			
				DataBind();			
		}

		protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit( e );
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			AppSettingsReader configurationAppSettings = new AppSettingsReader();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.daGetTaskAttachments = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			this.daGetTaskAttachments.SelectCommand = this.sqlSelectCommand1;
			this.daGetTaskAttachments.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																											new System.Data.Common.DataTableMapping("Table", "sp_tmTaskAttachmentSelect", new System.Data.Common.DataColumnMapping[] {
																																																						   new System.Data.Common.DataColumnMapping("TaskId", "TaskId"),
																																																						   new System.Data.Common.DataColumnMapping("Description", "Description"),
																																																						   new System.Data.Common.DataColumnMapping("FileName", "FileName"),
																																																						   new System.Data.Common.DataColumnMapping("FileLength", "FileLength"),
																																																						   new System.Data.Common.DataColumnMapping("ContentType", "ContentType"),
																																																						   new System.Data.Common.DataColumnMapping("AttachDate", "AttachDate"),
																																																						   new System.Data.Common.DataColumnMapping("UserName", "UserName"),
																																																						   new System.Data.Common.DataColumnMapping("TaskCode", "TaskCode"),
																																																						   new System.Data.Common.DataColumnMapping("TaskName", "TaskName"),
																																																						   new System.Data.Common.DataColumnMapping("IdTaskAttachment", "IdTaskAttachment")})});
			this.sqlSelectCommand1.CommandText = "[sp_tmTaskAttachmentSelect]";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskId", System.Data.SqlDbType.Int, 4));
			this.btnDownload.ServerClick += new System.EventHandler(this.btnDownload_ServerClick);
			this.Load += new System.EventHandler(this.Page_Load);
		}

		protected override void OnDataBinding(EventArgs e)
		{
			try
			{
				System.Data.DataTable dt = new DataTable();
				
				dt.Columns.Add(new DataColumn("Username", typeof(string)));
				dt.Columns.Add(new DataColumn("Description", typeof(string)));
				dt.Columns.Add(new DataColumn("FileName", typeof(string)));
				// FileLength and AttachDate are typed so the grid can format them as numbers and
				// dates.
				dt.Columns.Add(new DataColumn("FileLength", typeof(int)));
				dt.Columns.Add(new DataColumn("ContentType", typeof(string)));
				dt.Columns.Add(new DataColumn("AttachDate", typeof(DateTime)));

				// TaskId must be set before DataBind runs; otherwise 0 is sent.
				this.daGetTaskAttachments.SelectCommand.Parameters["@TaskId"].Value = _TaskId;

				this.daGetTaskAttachments.Fill(dt);

				if (dt.Rows.Count > 0)
				{										
					this.DataGrid1.DataSource = dt;
					this.DataGrid1.DataBind();										
				}
				else
				{
					this.lblError.Text = "No Task Attachments.";
					this.lblError.Visible = true;
				}
			}
			catch(Exception ex)
			{
				this.lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				this.lblError.Visible = true;
			}
		}

		#region Events
		private void btnDownload_ServerClick(object sender, System.EventArgs e)
		{
			SqlConnection sqlConnection = Utility.GetSqlConnection();
			byte[] fileData = null;

			try
			{
				sqlConnection.Open();
				
				// The attachment's own task decides: its project must grant the user ViewAttach,
				// the right that shows the attachment list (View.aspx).
				SqlCommand sqlProjectCommand = sqlConnection.CreateCommand();
				sqlProjectCommand.CommandText = "select c.ProjectId from tmTaskAttachment a join tmTask t on t.IdTask = a.TaskId " +
					"join tmCategory c on c.IdCategory = t.CategoryId where a.IdTaskAttachment = @TaskAttachmentId";
				// A non-numeric hidden value makes int.Parse throw, and the catch below reports
				// it.
				sqlProjectCommand.Parameters.Add("@TaskAttachmentId", int.Parse(hTaskAttachmentID.Value));
				object projectId = sqlProjectCommand.ExecuteScalar();
				// ExecuteScalar returns null when the attachment id matches no row, so an unknown
				// id is sent to NotAllowed as well.
				if (projectId == null || !((PageBase)Page).CurrentUser.HasRight("ViewAttach", (int)projectId))
					Response.Redirect("~/Authentication/Common/NotAllowed.aspx");

				SqlCommand sqlSelectCommand1 = sqlConnection.CreateCommand();
				sqlSelectCommand1.CommandText = "sp_tmTaskAttachmentSelectSingle";
				sqlSelectCommand1.CommandType = CommandType.StoredProcedure;
				sqlSelectCommand1.Parameters.Add("@TaskAttachmentId", int.Parse(hTaskAttachmentID.Value));

				// The first column of the first row is cast to a byte array; null here, from no
				// row, skips the download below.
				fileData = (byte[])sqlSelectCommand1.ExecuteScalar();
			}
			catch(Exception ex)
			{
				this.lblError.Text = "Unexpected error occurred. Details: " + ex.Message;
				this.lblError.Visible = true;
				// Returning here leaves the page to render with the error, and finally still
				// closes the connection.
				return;
			}
			finally
			{
				sqlConnection.Close();
			}

			if(fileData != null)
			{
				// Buffered page output is dropped so the response holds only the file bytes, and
				// End stops the rest of the page from rendering.
				Response.Clear();
				Response.ContentType = hContentType.Value;
				// The posted file name is placed in quotes as the suggested download name.
				Response.AddHeader("content-disposition", "attachment;filename=\""+hFileName.Value+"\"");
				Response.BinaryWrite(fileData);
				Response.End();
			}
		}
		#endregion
	}
}
