/*
 * Serves a task's attachment page: it takes the task id from the query string, looks up the task's
 * project to decide which rights apply, and lists, uploads, downloads and deletes files kept in
 * the database through stored procedures. OnInit builds the insert, download and delete commands
 * on the shared conn field, which CreateAndOpenConnection and CloseConnection reopen and close
 * around each use. Grid binding always goes through dgAtts_DataBinding, which refills dsAtts for
 * the current task and applies the sort kept in view state. An upload first checks the stored
 * license and the count of active users, and saves the posted file only after both pass.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Data.SqlClient;
using BraroRia.ProjectTracking.Common;
using System.IO;

namespace BraroRia.ProjectTracking.TaskControl.Tasks.TaskAttachment
{
	/// <summary>
	/// Opening the page needs the ViewAttach right; adding and deleting are further gated per
	/// project in OnInit and CheckUserRights.
	/// </summary>
	public class Attach : PageBase
	{
		#region Web controls declaration

		protected System.Web.UI.WebControls.Label TaskCode;
		protected System.Web.UI.WebControls.Label TaskName;
		protected System.Web.UI.WebControls.Label UserName;
		protected System.Web.UI.WebControls.RequiredFieldValidator AttachFieldValidator;
		protected System.Web.UI.WebControls.Button AttachSaver;
		protected System.Web.UI.WebControls.Button ViewTask;
		protected System.Web.UI.WebControls.DataGrid dgComms;
		protected System.Web.UI.HtmlControls.HtmlInputFile FileAttachment;
		protected System.Web.UI.WebControls.Panel AttachForm;
		protected System.Web.UI.WebControls.TextBox AttachDescription;

        #endregion

        #region Data members
		private string description = string.Empty;
		/// <summary>
		/// Default grid order, used until a sort command stores another expression in view state.
		/// </summary>
		private string sortField = "FileName";
		/// <summary>
		/// Shared by every command built in PrepareSqlCommand, so reopening it makes all of them
		/// usable again.
		/// </summary>
		private SqlConnection conn;
        private SqlCommand commAttachInsert;
		private SqlCommand commAttachDownload;
        private SqlCommand commAttachDelete;
		protected SqlCommand commTaskSelect;
		protected SqlCommand commTaskProject;
		/// <summary>
		/// Stays 0 when the query string has no TaskId or it does not parse.
		/// </summary>
		private int taskId = 0;
		/// <summary>
		/// imageLength, imageType and imageName are filled in AttachSaver_Click before ProcessFile
		/// reads them.
		/// </summary>
		private int imageLength;
		private String imageType;
		protected System.Web.UI.WebControls.DataGrid dgAtts;
		protected System.Data.SqlClient.SqlDataAdapter adaAtts;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected BraroRia.ProjectTracking.TaskControl.ds.dsAtts dsAtts;
		private String imageName;
		protected System.Data.SqlClient.SqlConnection sqlConnection1;
		#endregion

		private void Page_Load(object sender, System.EventArgs e)
		{
			// Only on the first request; postbacks rebind the grid from their own handlers.
			if(!IsPostBack)
			{
				SetTaskLabels();
				dgAtts.DataBind();

				//check user rights
				CheckUserRights();
			}
		}

		private void CheckUserRights()
		{
			int projId = ResolveProjectId();

			bool allowAdd = CurrentUser.HasRight("AddAttach", projId);
			bool allowDel = CurrentUser.HasRight("DelAttach", projId);

			// Redirects only when both rights are missing; a user with just one of them stays on
			// the page.
			if(!allowAdd && !allowDel)
				Response.Redirect("~/Authentication/Common/NotAllowed.aspx");
		}

        /// <summary>
        /// Apstraktna funkcija koju svaka izvedena klasa mora 
        /// da implementira, a vraca pravo potrebno da bi se
        /// pristupilo stranici.
        /// </summary>
        /// <returns>Ime prava.</returns>
        protected override string GetUserRightForAccess()
        {
            return "ViewAttach";
        }

        /// <summary>
        /// Apstraktna funkcija koju svaka izvedena klasa mora 
        /// da implementira, a vraca ime stranice koja se koristi.
        /// </summary>
        /// <returns>Ime stranice.</returns>
        protected override string GetPageName()
        {
            return "Task Attachments";
        }

		private void SetTaskLabels()
		{
			try
			{
				CreateAndOpenConnection();

				// InitializeComponent leaves this command without a connection, so it is attached
				// here on each call.
				commTaskSelect.Connection = conn;
				commTaskSelect.Parameters["@IdTask"].Value = taskId;

				SqlDataReader reader = commTaskSelect.ExecuteReader();
				reader.Read();

				// Read is called before HasRows; when the task is not found the labels keep their
				// markup values.
				if(reader.HasRows)
				{
					TaskName.Text = reader["TaskName"].ToString();
					TaskCode.Text = reader["TaskCode"].ToString();
					UserName.Text = CurrentUser.UserName;
				}

				reader.Close();
			}
			finally
			{
				CloseConnection();
			}
		}

		protected override void OnInit(EventArgs e)
		{
			InitializeComponent();

			try
			{
				// A parse failure is swallowed, leaving taskId at 0, so the project lookup below
				// finds no row and uses project 0.
				if(Request.QueryString["TaskId"] != null)
					taskId = int.Parse(Request.QueryString["TaskId"]);
			}
			catch
			{

			}

			// Must come before PrepareSqlCommand, which copies conn into each new command.
			CreateAndOpenConnection();

			//dobija se id projekta
			PrepareSqlCommand(ref commTaskProject, "sp_tmTaskProjectSelect");
			commTaskProject.Parameters.Add("@TaskId", taskId);

			SqlDataReader reader = commTaskProject.ExecuteReader();
			reader.Read();

			int projectId = 0;
			if(reader.HasRows)
			{
				projectId = (int)reader["ProjectId"];
			}

			reader.Close();

			//ako korisnik nema pravo da brise attachmente
			//sakriva se dugme za brisanje
            if(!CurrentUser.HasRight("DelAttach", projectId))
                dgAtts.Columns[dgAtts.Columns.Count - 1].Visible = false;

			//ako korisnik nema pravo da dodaje nove attachmente
			//sakriva se forma za dodavanje
            if(!CurrentUser.HasRight("AddAttach", projectId))
                AttachForm.Visible = false;

            // These commands are kept as fields; later handlers only set parameter values and
            // reopen conn.
            PrepareSqlCommand(ref commAttachInsert, "sp_tmTaskAttachmentInsert");
            commAttachInsert.Parameters.Add("@UserId", SqlDbType.Int, 4);
			commAttachInsert.Parameters.Add("@TaskId", SqlDbType.Int, 4);
			commAttachInsert.Parameters.Add("@FileContent", SqlDbType.Image);
			commAttachInsert.Parameters.Add("@FileLength", SqlDbType.Int, 4);
			commAttachInsert.Parameters.Add("@ContentType", SqlDbType.NVarChar, 15);
			commAttachInsert.Parameters.Add("@FileName", SqlDbType.NVarChar, 50);
			commAttachInsert.Parameters.Add("@Description", SqlDbType.Text, 64);

			PrepareSqlCommand(ref commAttachDownload, "sp_tmTaskAttachmentSelectSingle");
			commAttachDownload.Parameters.Add("@TaskAttachmentId", SqlDbType.Int, 4);

			PrepareSqlCommand(ref commAttachDelete, "sp_tmTaskAttachmentDelete");
			commAttachDelete.Parameters.Add("@TaskAttachmentId", SqlDbType.Int, 4);

			CloseConnection();

			// Called after InitializeComponent so the Load handler wired there is already
			// attached.
			base.OnInit(e);
		}
		
		private void InitializeComponent()
		{
			System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
			this.adaAtts = new System.Data.SqlClient.SqlDataAdapter();
			this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
			this.sqlConnection1 = new System.Data.SqlClient.SqlConnection();
			this.commTaskSelect = new System.Data.SqlClient.SqlCommand();
			this.dsAtts = new BraroRia.ProjectTracking.TaskControl.ds.dsAtts();
			((System.ComponentModel.ISupportInitialize)(this.dsAtts)).BeginInit();
			this.AttachSaver.Click += new System.EventHandler(this.AttachSaver_Click);
			this.dgAtts.ItemCommand += new System.Web.UI.WebControls.DataGridCommandEventHandler(this.dgAtts_ItemCommand);
			this.dgAtts.PageIndexChanged += new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgAtts_PageIndexChanged);
			this.dgAtts.SortCommand += new System.Web.UI.WebControls.DataGridSortCommandEventHandler(this.dgAtts_SortCommand);
			this.dgAtts.DataBinding += new System.EventHandler(this.dgAtts_DataBinding);
			this.ViewTask.Click += new System.EventHandler(this.ViewTask_Click);
			// 
			// adaAtts
			// 
			this.adaAtts.SelectCommand = this.sqlSelectCommand1;
			this.adaAtts.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
																							  new System.Data.Common.DataTableMapping("Table", "sp_tmTaskAttachmentSelect", new System.Data.Common.DataColumnMapping[] {
																																																			 new System.Data.Common.DataColumnMapping("TaskId", "TaskId"),
																																																			 new System.Data.Common.DataColumnMapping("Description", "Description"),
																																																			 new System.Data.Common.DataColumnMapping("FileName", "FileName"),
																																																			 new System.Data.Common.DataColumnMapping("FileLength", "FileLength"),
																																																			 new System.Data.Common.DataColumnMapping("ContentType", "ContentType"),
																																																			 new System.Data.Common.DataColumnMapping("AttachDate", "AttachDate"),
																																																			 new System.Data.Common.DataColumnMapping("UserName", "UserName"),
																																																			 new System.Data.Common.DataColumnMapping("TaskCode", "TaskCode"),
																																																			 new System.Data.Common.DataColumnMapping("TaskName", "TaskName")})});
			// 
			// sqlSelectCommand1
			// 
			this.sqlSelectCommand1.CommandText = "sp_tmTaskAttachmentSelect";
			this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
			this.sqlSelectCommand1.Connection = this.sqlConnection1;
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
			this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@TaskId", System.Data.SqlDbType.Int, 4));
			// 
			// sqlConnection1
			// 
			this.sqlConnection1.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
			// 
			// commTaskSelect
			// 
			this.commTaskSelect.CommandText = "sp_tmTaskSelect";
			this.commTaskSelect.CommandType = System.Data.CommandType.StoredProcedure;
			this.commTaskSelect.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdTask", System.Data.SqlDbType.Int, 4));
			// 
			// dsAtts
			// 
			this.dsAtts.DataSetName = "dsAtts";
			this.dsAtts.Locale = new System.Globalization.CultureInfo("sr-Latn-RS");
			this.Load += new System.EventHandler(this.Page_Load);
			((System.ComponentModel.ISupportInitialize)(this.dsAtts)).EndInit();

		}

		/// <summary>
		/// Passed by ref so the field itself receives the new command, replacing any earlier one.
		/// </summary>
		private void PrepareSqlCommand(ref SqlCommand comm, string spName)
		{
			comm = new SqlCommand();
			comm.Connection = conn;
			comm.CommandType = CommandType.StoredProcedure;
			comm.CommandText = spName;
		}
		
		/// <summary>
		/// Creates the connection lazily and opens it only when it is closed, so nested calls reuse
		/// one open connection.
		/// </summary>
		private void CreateAndOpenConnection()
		{
			if(conn == null)
				conn = Utility.GetSqlConnection();

			if(conn.State == ConnectionState.Closed)
				conn.Open();
		}

		private void CloseConnection()
		{
			if(conn.State != ConnectionState.Closed)
				conn.Close();
		}

		/// <summary>
		/// Repeats the TaskId parsing and project lookup done in OnInit, closing the connection in
		/// finally; returns 0 when no project row is found.
		/// </summary>
		private int ResolveProjectId()
		{
			try
			{
				if(Request.QueryString["TaskId"] != null)
					taskId = int.Parse(Request.QueryString["TaskId"]);
			}
			catch
			{

			}

			try
			{
				CreateAndOpenConnection();

				PrepareSqlCommand(ref commTaskProject, "sp_tmTaskProjectSelect");
				commTaskProject.Parameters.Add("@TaskId", taskId);

				SqlDataReader reader = commTaskProject.ExecuteReader();
				reader.Read();

				int projectId = 0;
				if(reader.HasRows)
				{
					projectId = (int)reader["ProjectId"];
				}

				reader.Close();

				return projectId;
			}
			finally
			{
				CloseConnection();
			}
		}

		#region Button event handlers

		private void AttachSaver_Click(object sender, System.EventArgs e)
		{
			bool isValid = false;

			int LicenseType = 0;
			int NumberOfLicense = 0;
			int usedLicenses = 0;
			String FirstName = "";
			String LastName = "";
			String CompanyName = "";
			String LicenseKey = "";
			SqlConnection conn = Utility.GetSqlConnection();

			try
			{
				conn.Open();
				
				SqlCommand cmd = conn.CreateCommand();
				cmd.CommandType = CommandType.Text;
				// Reads all license properties as one row; if no row comes back the zero and empty
				// defaults above stay.
				cmd.CommandText = "select cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType,"
					+"cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses,"
					+"cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName,"
					+"cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName,"
					+"cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName,"
					+"cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";
				SqlDataReader rez = cmd.ExecuteReader();
				try 
				{
					if (rez.Read())
					{	
						LicenseType = (int)rez["LicenseType"];
						NumberOfLicense = (int)rez["NumberOfLicenses"];
						FirstName = ((string) rez["FirstName"]).ToUpper();
						LastName = ((string) rez["LastName"]).ToUpper();
						CompanyName = ((string) rez["CompanyName"]).ToUpper();
						LicenseKey = (string) rez["LicenseKey"];
					}
				} 
				finally
				{
					rez.Close();
				}
				// Type 0 needs no signature check.
				if (LicenseType == 0) /* TRIAL */
				{
					isValid = true;
				}
				else
				{
					// Layout of the 69 characters: index 0 is the type flag, 1 to 4 the hex count,
					// 5 to 20 first name, 21 to 36 last name, 37 to 68 company, each padded with
					// spaces.
					char[] LicenseString = new char[69];
					// Low byte then high byte, each right-aligned in two hex digits; 300 gives
					// 0x2C and 1, so "2C 1".
					string suppNumber = String.Format("{0,2:X}{1,2:X}", (NumberOfLicense & 0xFF), (NumberOfLicense >> 8)& 0xFF);

					int i=0;
					LicenseString[i++] = (LicenseType==1)?'1':'0';
					for(i=0; i<4; i++) LicenseString[1+i] = (i < suppNumber.Length)? suppNumber[i]: ' ';
					for(i=0; i<16; i++) LicenseString[5+i] = (i < FirstName.Length)? FirstName[i]: ' ';
					for(i=0; i<16; i++) LicenseString[21+i] = (i < LastName.Length)? LastName[i]: ' ';
					for(i=0; i<32; i++) LicenseString[37+i] = (i < CompanyName.Length)? CompanyName[i]: ' ';

					System.Security.Cryptography.RSACryptoServiceProvider rsa = new System.Security.Cryptography.RSACryptoServiceProvider();

					rsa.FromXmlString(
						"<RSAKeyValue>"+
						"<Modulus>s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=</Modulus>"+
						"<Exponent>AQAB</Exponent>"+
						"</RSAKeyValue>"
						);
					// The ASCII bytes of the built string are checked against the Base64 signature
					// with MD5 and the embedded public key.
					isValid = rsa.VerifyData(System.Text.Encoding.ASCII.GetBytes(LicenseString), 
						new System.Security.Cryptography.MD5CryptoServiceProvider(),
						Convert.FromBase64String(LicenseKey));
				}
				// Response.Redirect ends the response, so nothing below runs for an invalid
				// license.
				if (!isValid)
					Response.Redirect("~/Authentication/Common/License.aspx");
				
				/* Provera broja svih ulogovanih i broja dozvolenih */
				cmd = conn.CreateCommand();
				cmd.CommandType = CommandType.Text;
				// Stale active-user rows are purged first; types 0 and 1 count active sessions,
				// any other type counts users in vw_ctUser.
				cmd.CommandText = string.Format("delete from ctActiveUsers where TimeStamp < @TimeStamp; select count(*) from {0}",
					(LicenseType == 0 || LicenseType == 1)?"ctActiveUsers":"vw_ctUser");
				// The setting is prefixed with a minus sign, so an ExpiryTime of 20 purges rows
				// older than 20 minutes.
				cmd.Parameters.Add("@TimeStamp", SqlDbType.DateTime).Value =
					DateTime.Now.AddMinutes(double.Parse("-" + ConfigurationSettings.AppSettings["ExpiryTime"]));
				usedLicenses = (int)cmd.ExecuteScalar();

				// The license count is an upper bound; being exactly at it still passes.
				if (usedLicenses > NumberOfLicense)
					Response.Redirect("~/Authentication/Common/License.aspx");
			}
			finally
			{
				conn.Close();
			}

			if (Request.Files.Count > 0)
			{
				HttpPostedFile file = FileAttachment.PostedFile;
				this.imageLength = file.ContentLength;
				this.imageType = file.ContentType;
				// Keeps the part after the last backslash: "C:\docs\a.txt" gives "a.txt"; with no
				// backslash, LastIndexOf returns -1 and the whole name is kept.
				imageName = file.FileName.Substring(file.FileName.LastIndexOf("\\")+1,
					file.FileName.Length - file.FileName.LastIndexOf("\\") - 1);

				// An empty upload is not saved.
				if (file.ContentLength > 0)
				{
					ProcessFile(file);
				}
			}
		}

		#endregion

		private void ProcessFile(HttpPostedFile file)
		{
			Stream fileStream = file.InputStream;
			byte[] fileBitStream = new byte[file.ContentLength];

			// The whole file is buffered in memory before the insert.
			fileStream.Read(fileBitStream, 0, file.ContentLength);

			description = AttachDescription.Text;

			try
			{
				CreateAndOpenConnection();

				commAttachInsert.Parameters["@UserID"].Value = CurrentUser.UserId;
                commAttachInsert.Parameters["@TaskId"].Value = taskId;
				commAttachInsert.Parameters["@FileLength"].Value = this.imageLength;
				commAttachInsert.Parameters["@ContentType"].Value = this.imageType;
				commAttachInsert.Parameters["@FileContent"].Value = fileBitStream;
				commAttachInsert.Parameters["@FileName"].Value = imageName;
				commAttachInsert.Parameters["@Description"].Value = description;

				commAttachInsert.ExecuteNonQuery();

				// Rebinding reruns dgAtts_DataBinding so the new attachment shows.
				dgAtts.DataBind();
			}
			finally
			{
				CloseConnection();
			}
		}


		private void dgAtts_DataBinding(object sender, System.EventArgs e)
		{
			sqlSelectCommand1.Parameters["@TaskId"].Value = taskId;

			// dsAtts is built anew in InitializeComponent on each request, so Fill loads only this
			// task's rows.
			adaAtts.Fill(dsAtts);

			// With no rows the DataSource is left unset.
			if(dsAtts.Tables[0].Rows.Count > 0)
			{
				dsAtts.Tables[0].DefaultView.Sort = ViewState["sortField"] == null ? sortField : (string)ViewState["sortField"];
				dgAtts.DataSource = dsAtts.Tables[0].DefaultView;
			}
		}

		private void dgAtts_SortCommand(object source, System.Web.UI.WebControls.DataGridSortCommandEventArgs e)
		{
			// SortExpression comes from the clicked column's markup.
			sortField = e.SortExpression;
			// Kept in view state, so paging, deleting and attaching keep the chosen order.
			ViewState["sortField"] = sortField;
			dgAtts.DataBind();
		}

		private void dgAtts_PageIndexChanged(object source, System.Web.UI.WebControls.DataGridPageChangedEventArgs e)
		{
			// Rebinding after setting the index reruns the data fetch and sort.
			dgAtts.CurrentPageIndex = e.NewPageIndex;
			dgAtts.DataBind();
		}

		private void dgAtts_ItemCommand(object source, System.Web.UI.WebControls.DataGridCommandEventArgs e)
		{
			if(e.CommandName == "Download")
			{
				try
				{
					byte[] fileBytes = null;
					int arraySize = 0;

					CreateAndOpenConnection();

                    // Relies on the grid's column order from the end: id second to last, length
                    // third, content type fourth and file name fifth.
                    commAttachDownload.Parameters["@TaskAttachmentID"].Value = int.Parse(e.Item.Cells[e.Item.Cells.Count - 2].Text);
					arraySize = int.Parse(e.Item.Cells[e.Item.Cells.Count - 3].Text);

					fileBytes = new byte[arraySize];
					// The preallocated array is replaced by the bytes the stored procedure
					// returns.
					fileBytes = (byte[])commAttachDownload.ExecuteScalar();

					Response.Clear();
					Response.ContentType = e.Item.Cells[e.Item.Cells.Count - 4].Text;
					Response.AddHeader("content-disposition", "attachment;" + "filename=" + e.Item.Cells[e.Item.Cells.Count - 5].Text);
					Response.BinaryWrite(fileBytes);
					// Response.End stops the page, so the grid is not rendered; the finally block
					// still closes the connection.
					Response.End();
				}
				finally
				{
					CloseConnection();
				}
			}
			else if(e.CommandName == "Delete")
			{
				try
				{
					CreateAndOpenConnection();

                    commAttachDelete.Parameters["@TaskAttachmentID"].Value = int.Parse(e.Item.Cells[e.Item.Cells.Count - 2].Text);
					commAttachDelete.ExecuteNonQuery();

					// Rebinds the grid through the base class after the row is removed.
					RefineBind(dgAtts);
				}
				finally
				{
					CloseConnection();
				}
			}
		}
		#region ViewTask_Click

		private void ViewTask_Click(object sender, System.EventArgs e)
		{
			// Leaves the page through the base class's NavigateBack.
			NavigateBack();
		}

		#endregion
	}
}
