/*
 * Lists the files picked for removal and deletes them when the user confirms. On the first request
 * DataBind fills dsFileList from one of three sources: a FolderId query value, a FileList query
 * value or the stored file selection. The grid's header row shows either that folder's local path
 * or the project root path. On OK, btnOk_Click reads the license properties, checks the key and
 * the active user count, then sends the comma-separated IDs held in hFileSelection to a
 * stored-procedure delete. All commands share the dbc connection, and each delete helper closes it
 * only if that helper opened it.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

using BraroRia.ProjectTracking.SourceControl.ds;
using System.Security.Cryptography;


namespace BraroRia.ProjectTracking.SourceControl.UI.File
{
	public class Remove : BraroRia.ProjectTracking.SourceControl.Templates.scPage
	{
		protected System.Web.UI.WebControls.Label lblError;
		protected System.Web.UI.WebControls.DataGrid uwgFiles;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFolderPath dsFolderPath;
		protected System.Data.SqlClient.SqlDataAdapter daFolderPath;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand1;
		protected System.Data.SqlClient.SqlConnection dbc;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsFileList dsFileList;
		protected System.Data.SqlClient.SqlDataAdapter daFileList;
		protected System.Data.SqlClient.SqlCommand sqlSelectCommand2;
		protected System.Data.SqlClient.SqlCommand cmdDeleteFileList;
		protected System.Data.SqlClient.SqlCommand cmdDeleteFile;
		protected System.Web.UI.WebControls.CheckBox chkFromDB;
		protected System.Web.UI.WebControls.Button btnOk;
		protected System.Web.UI.WebControls.Button btnCancel;
		protected BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath dsUserProjectPath;
		protected System.Data.SqlClient.SqlDataAdapter daUserProjectPath;
		protected System.Data.SqlClient.SqlCommand sqlInsertCommand2;
		protected System.Data.SqlClient.SqlCommand sqlCommand1;
		/// <summary>
		/// Both deletion methods read this value as a comma-separated list of file IDs.
		/// </summary>
		protected System.Web.UI.HtmlControls.HtmlInputHidden hFileSelection;
		protected System.Web.UI.HtmlControls.HtmlForm frm;

		/// <summary>
		/// Override abstract class property to return name of the page
		/// </summary>
		protected override string GetPageName()
		{
			return "Remove File(s)";
		}
		/// <summary>
		/// Enables page content compression
		/// </summary>
		protected override bool CompressPage()
		{
			return true;
		}

		/// <summary>
		/// Binds only on the first request; if binding throws, the message is shown and OK is
		/// hidden so nothing can be submitted without a file list.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			if (!IsPostBack)
			{
				try
				{
					this.DataBind();
				}
				catch( Exception x )
				{
                    this.lblError.Text = x.Message;
                    this.lblError.Visible = true;
                    this.btnOk.Visible = false;
				}
				finally
				{
					dbc.Close();
				}
			}
			// Set on every request, so the client GetFileSelection() function runs before each OK
			// postback.
			btnOk.Attributes["onclick"] = "GetFileSelection();";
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
            System.Configuration.AppSettingsReader configurationAppSettings = new System.Configuration.AppSettingsReader();
            this.dsFolderPath = new BraroRia.ProjectTracking.SourceControl.ds.dsFolderPath();
            this.daFolderPath = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlSelectCommand1 = new System.Data.SqlClient.SqlCommand();
            this.dbc = new System.Data.SqlClient.SqlConnection();
            this.dsFileList = new BraroRia.ProjectTracking.SourceControl.ds.dsFileList();
            this.daFileList = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlSelectCommand2 = new System.Data.SqlClient.SqlCommand();
            this.cmdDeleteFileList = new System.Data.SqlClient.SqlCommand();
            this.cmdDeleteFile = new System.Data.SqlClient.SqlCommand();
            this.dsUserProjectPath = new BraroRia.ProjectTracking.SourceControl.ds.dsUserProjectPath();
            this.daUserProjectPath = new System.Data.SqlClient.SqlDataAdapter();
            this.sqlInsertCommand2 = new System.Data.SqlClient.SqlCommand();
            this.sqlCommand1 = new System.Data.SqlClient.SqlCommand();
            ((System.ComponentModel.ISupportInitialize)(this.dsFolderPath)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsFileList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).BeginInit();
            this.dsFolderPath.DataSetName = "dsFolderPath";
            this.dsFolderPath.Locale = new System.Globalization.CultureInfo("en-US");
            this.daFolderPath.SelectCommand = this.sqlSelectCommand1;
            this.daFolderPath.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                        new System.Data.Common.DataTableMapping("Table", "sp_scGetFolderPath", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                new System.Data.Common.DataColumnMapping("Local Path", "Local Path")})});
            this.sqlSelectCommand1.CommandText = "[sp_scGetFolderPath]";
            this.sqlSelectCommand1.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlSelectCommand1.Connection = this.dbc;
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
            this.sqlSelectCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
            this.dbc.ConnectionString = ((string)(configurationAppSettings.GetValue("ConnectionString", typeof(string))));
            this.dsFileList.DataSetName = "dsFileList";
            this.dsFileList.Locale = new System.Globalization.CultureInfo("en-US");
            this.daFileList.SelectCommand = this.sqlSelectCommand2;
            this.daFileList.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                                new System.Data.Common.DataTableMapping("Table", "sp_scGetFileList", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                       new System.Data.Common.DataColumnMapping("IdFile", "IdFile"),
                                                                                                                                                                                                       new System.Data.Common.DataColumnMapping("Relative Path", "Relative Path"),
                                                                                                                                                                                                       new System.Data.Common.DataColumnMapping("Full Path", "Full Path"),
                                                                                                                                                                                                       new System.Data.Common.DataColumnMapping("MD5", "MD5")})});
            this.sqlSelectCommand2.CommandText = "[sp_scGetRecursiveRemoveList]";
            this.sqlSelectCommand2.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlSelectCommand2.Connection = this.dbc;
            this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
            this.sqlSelectCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FolderId", System.Data.SqlDbType.Int, 4));
            this.cmdDeleteFileList.CommandText = "[sp_scFileListDelete]";
            this.cmdDeleteFileList.CommandType = System.Data.CommandType.StoredProcedure;
            this.cmdDeleteFileList.Connection = this.dbc;
            this.cmdDeleteFileList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.cmdDeleteFileList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
            this.cmdDeleteFileList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FileList", System.Data.SqlDbType.NVarChar, -1));
            this.cmdDeleteFileList.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FromDatabase", System.Data.SqlDbType.Bit, 1));
            this.cmdDeleteFile.CommandText = "[sp_scFileDelete]";
            this.cmdDeleteFile.CommandType = System.Data.CommandType.StoredProcedure;
            this.cmdDeleteFile.Connection = this.dbc;
            this.cmdDeleteFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.cmdDeleteFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
            this.cmdDeleteFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@IdFile", System.Data.SqlDbType.Int, 4));
            this.cmdDeleteFile.Parameters.Add(new System.Data.SqlClient.SqlParameter("@FromDatabase", System.Data.SqlDbType.Bit, 1));
            this.dsUserProjectPath.DataSetName = "dsUserProjectPath";
            this.dsUserProjectPath.Locale = new System.Globalization.CultureInfo("en-US");
            this.daUserProjectPath.InsertCommand = this.sqlInsertCommand2;
            this.daUserProjectPath.SelectCommand = this.sqlCommand1;
            this.daUserProjectPath.TableMappings.AddRange(new System.Data.Common.DataTableMapping[] {
                                                                                                        new System.Data.Common.DataTableMapping("Table", "sp_scUserProjectPathGet", new System.Data.Common.DataColumnMapping[] {
                                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("UserId", "UserId"),
                                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("ProjectId", "ProjectId"),
                                                                                                                                                                                                                     new System.Data.Common.DataColumnMapping("RootPath", "RootPath")})});
            this.sqlInsertCommand2.CommandText = "[sp_scUserProjectPathInsert]";
            this.sqlInsertCommand2.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlInsertCommand2.Connection = this.dbc;
            this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4, "UserId"));
            this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4, "ProjectId"));
            this.sqlInsertCommand2.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RootPath", System.Data.SqlDbType.NVarChar, 200, "RootPath"));
            this.sqlCommand1.CommandText = "[sp_scUserProjectPathGet]";
            this.sqlCommand1.CommandType = System.Data.CommandType.StoredProcedure;
            this.sqlCommand1.Connection = this.dbc;
            this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@RETURN_VALUE", System.Data.SqlDbType.Int, 4, System.Data.ParameterDirection.ReturnValue, false, ((System.Byte)(0)), ((System.Byte)(0)), "", System.Data.DataRowVersion.Current, null));
            this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@UserId", System.Data.SqlDbType.Int, 4));
            this.sqlCommand1.Parameters.Add(new System.Data.SqlClient.SqlParameter("@ProjectId", System.Data.SqlDbType.Int, 4));
            this.uwgFiles.ItemDataBound += new System.Web.UI.WebControls.DataGridItemEventHandler(this.uwgFiles_ItemDataBound);
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            this.Load += new System.EventHandler(this.Page_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dsFolderPath)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsFileList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dsUserProjectPath)).EndInit();
        }
        #endregion

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			NavigateBack();
		}
		/// <summary>
		/// Gets the file list
		/// </summary>
		public override void DataBind()
		{
			// Sources are tried in order: FolderId, then FileList, then the stored selection; with
			// none of them the method throws, which Page_Load turns into the error label.
			if ( Request["FolderId"] != null )
			{
				// The FolderId branch uses daFileList, whose command runs
				// sp_scGetRecursiveRemoveList for that folder.
				daFileList.SelectCommand.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId;
				daFileList.SelectCommand.Parameters["@FolderId"].Value = Convert.ToInt32( Request["FolderId"] );
				daFileList.Fill( dsFileList );
			}
			else if ( Request["FileList"] != null )
			{
				// Clearing first keeps rows from an earlier fill out of this list.
				dsFileList.Clear();

				SqlCommand cmd;
				cmd = dbc.CreateCommand();
				cmd.CommandType = CommandType.StoredProcedure;
				cmd.CommandText = "sp_scGetFileList";

				cmd.Parameters.Add( "@UserId", SourceControl.CurrentUser.UserId );
				cmd.Parameters.Add( "@FileList", Request["FileList"] );
				cmd.Parameters.Add("@Condition", "fld.MasterId is null");

				SqlDataAdapter da = new SqlDataAdapter( cmd );
				// Fills the sp_scGetFileList table, the same table daFileList's mapping fills, so
				// the grid binds one table whichever branch ran.
				da.Fill( dsFileList, "sp_scGetFileList" );
			}
				// Try the stored file selection.
			else if ( SourceControl.SelectedFilesReadInit() )
			{
				String strFileIDs = "";
				SqlCommand cmd;
				SqlDataAdapter da;
				dsFileList.Clear();
				while ( SourceControl.SelectedFilesReadBlock( ref strFileIDs ) )
				{
					cmd = dbc.CreateCommand();
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.CommandText = "sp_scGetFileList";

					cmd.Parameters.Add( "@UserId", SourceControl.CurrentUser.UserId );
					cmd.Parameters.Add( "@FileList", strFileIDs );
					cmd.Parameters.Add("@Condition", "fld.MasterId is null");

					da = new SqlDataAdapter( cmd );
					da.Fill( dsFileList, "sp_scGetFileList" );
				}
			}
			else 
				throw new Exception("Page received no parameter.");

			// This call will bind data to user controls.
			base.DataBind();
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// Check security key
			bool validKey = false;
			// These defaults stay in place if the property query returns no row.
			int licenseType = 0;
			int maxLicense = 0;
			int iCurrentUsers = 0;

			string fname = "";
			string lname = "";
			string companyName = "";
			string licenseKey = "";

			SqlConnection connection = Utility.GetSqlConnection();

			try
			{
				connection.Open();
				SqlCommand cmd = connection.CreateCommand();
				cmd.CommandType = CommandType.Text;
				// Reads all six license properties as one row, cast to the types and widths the
				// key text below is built from.
				cmd.CommandText = "select cast (dbo.fn_scGetAppProperty( 'License', 'LicenseType' ) as int) as LicenseType," + 
					"cast (dbo.fn_scGetAppProperty( 'License', 'NumberOfLicenses' ) as int) as NumberOfLicenses," +
					"cast (dbo.fn_scGetAppProperty( 'License', 'FirstName' ) as nvarchar(16)) as FirstName," + 
					"cast (dbo.fn_scGetAppProperty( 'License', 'LastName' ) as nvarchar(16)) as LastName," + 
					"cast (dbo.fn_scGetAppProperty( 'License', 'CompanyName' ) as nvarchar(32)) as CompanyName," + 
					"cast (dbo.fn_scGetAppProperty( 'License', 'LicenseKey' ) as varchar(172)) as LicenseKey";

				SqlDataReader dr = cmd.ExecuteReader();

				try 
				{
					if ( dr.Read() ) 
					{
						licenseType = (int) dr["LicenseType"];
						maxLicense = (int) dr["NumberOfLicenses"];
						// Names are upper-cased, so the signed text does not depend on their
						// stored case.
						fname = ((string) dr["FirstName"]).ToUpper();
						lname = ((string) dr["LastName"]).ToUpper();
						companyName = ((string) dr["CompanyName"]).ToUpper();
						licenseKey = (string) dr["LicenseKey"];
					}
				}
				finally 
				{
					dr.Close();
				}


				// License type 0 skips the signature check entirely.
				if ( licenseType == 0 )	// Evaluation license is always valid.
				{
					validKey = true;
				}
				else // Verify personal license key.
				{
					// The signed text is 69 characters: index 0 is '1' for license type 1 and '0'
					// otherwise, 1–4 the license count in hex, 5–20 first name, 21–36 last name,
					// 37–68 company name, each cut or space-padded to its width.
					char[] data = new char[37+32]; // 37 + 32 characters max.

					// Writes the low byte, then the high byte, of maxLicense as two right-aligned
					// hex digits each; for example maxLicense 5 gives " 5 0" and 300 (0x12C) gives
					// "2C 1".
					string maxStr = string.Format( "{0,2:X}{1,2:X}", (maxLicense & (0xFF)), ((maxLicense>>8) & (0xFF)));
					int i = 0;

					data[i++] = (licenseType==1)?'1':'0';

					for( i=0; i<4; i++ ){
						data[1+i] = (i<maxStr.Length)?maxStr[i]:' ';
					}

					for( i=0; i<16; i++ ){
						data[5+i] = (i<fname.Length)?fname[i]:' ';
					}

					for( i=0; i<16; i++ ){
						data[21+i] = (i<lname.Length)?lname[i]:' ';
					}

					for( i=0; i<32; i++ ){
						data[37+i] = (i<companyName.Length)?companyName[i]:' ';
					}

					string modulusXml = "<RSAKeyValue><Modulus>" + 
						"s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCkt" +
						"ejX4EQ0WOuRolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsP" +
						"c/DdofvBvBk49gmu0mFEkwO3z2O6UDYvtr+MnFUKompqP9W40" +
						"jC94r0EAvl/9i4Fjf8=" +  
						"</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
                    
					RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
					rsa.FromXmlString( modulusXml );

					// The stored key must be Base64 and is checked as an RSA signature, using an
					// MD5 hash, over the ASCII bytes of the text built above, with the public key
					// from modulusXml.
					validKey = rsa.VerifyData( Encoding.ASCII.GetBytes(data), new MD5CryptoServiceProvider(), Convert.FromBase64String( licenseKey ));
				}

				if ( !validKey ) 
				{
					Response.Redirect( "~/Authentication/Common/License.aspx" );
				}

				// Check if there are not too many concurrent users.

				// First cleanup ctActiveUsers
				cmd = connection.CreateCommand();
				cmd.CommandType = CommandType.Text;
				// Removes active-user rows older than the expiry cutoff, then counts users from
				// ctActiveUsers for license types 0 and 1, or from vw_ctUser for any other type.
				cmd.CommandText = string.Format( "delete from ctActiveUsers where TimeStamp < @Expiry; select count(*) from {0}", 
					(licenseType == 0 || licenseType == 1)?"ctActiveUsers":"vw_ctUser" );
				// ExpiryTime gets a leading '-' before parsing so the cutoff lies in the past; an
				// ExpiryTime of 20 gives a cutoff 20 minutes before now.
				cmd.Parameters.Add( "@Expiry", SqlDbType.DateTime ).Value =
					DateTime.Now.AddMinutes( Double.Parse( "-" + ConfigurationSettings.AppSettings["ExpiryTime"] ) );


				iCurrentUsers = (int) cmd.ExecuteScalar();

				// Verify that user count does not exceed maximum number from license.
				if ( iCurrentUsers > maxLicense )
					Response.Redirect( "~/Authentication/Common/License.aspx" );


			}
			catch( System.Exception ex )
			{
				lblError.Text = ex.Message;
			}
			finally
			{
				connection.Close();
			}

			// Do the deletion.
			if ( DeleteFiles( DeletionMethod.DeleteAllAtOnce ) == true )
			{
				// Go Back.
				NavigateBack();
			}

		}

		/// <summary>
		/// DeleteOneByOne calls sp_scFileDelete once per ID; DeleteAllAtOnce sends the whole
		/// comma-separated string in one sp_scFileListDelete call.
		/// </summary>
		public enum DeletionMethod { DeleteOneByOne, DeleteAllAtOnce }

		private bool DeleteFiles( DeletionMethod dm )
		{
			switch( dm )
			{
				case DeletionMethod.DeleteOneByOne :
					// Opening dbc here means DeleteFile finds it open and leaves it open, so every
					// ID uses one connection, closed on the first failure or after the last ID.
					dbc.Open();
					// An empty selection splits into one empty entry, which int.Parse rejects.
					string[] strIdFile = hFileSelection.Value.Split(',');
					foreach( string s in strIdFile )
					{
						if ( DeleteFile( int.Parse(s) ) == false )
						{
							dbc.Close();
							return false;
						}
					}
					dbc.Close();
					return true;

				case DeletionMethod.DeleteAllAtOnce :
					// The list is passed on unchanged; splitting it is left to the procedure.
					return DeleteFileList( hFileSelection.Value );

				default :
					return false;
			}
			
		}

		// Removes file
		private bool DeleteFile( int iIdFile )
		{
			// Records whether the caller already opened dbc, so the finally block closes the
			// connection only when this method opened it.
			bool bOpenConn = ( dbc.State == ConnectionState.Open ? true : false );

			try
			{
				if ( bOpenConn ==  false )
					dbc.Open();
								
				cmdDeleteFile.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId;
				cmdDeleteFile.Parameters["@IdFile"].Value = iIdFile;
				cmdDeleteFile.Parameters["@FromDatabase"].Value = chkFromDB.Checked;

				cmdDeleteFile.ExecuteNonQuery();
                
				// Returns true only when the procedure's return value is 0; any other value, or an
				// exception shown in lblError, leads to false.
				if ( (int)cmdDeleteFile.Parameters["@RETURN_VALUE"].Value == 0 )
					return true;

			}
			catch( System.Exception ex )
			{
				lblError.Text = ex.Message;
				lblError.Visible = true;
			}
			finally
			{
				if ( bOpenConn == false )
					dbc.Close();
			}

			return false;
		}

		// Removes files
		private bool DeleteFileList( string strFileList )
		{
			// Same open and close rule as DeleteFile, so it works with dbc open or closed.
			bool bOpenConn = ( dbc.State == ConnectionState.Open ? true : false );

			try
			{
				if ( bOpenConn ==  false )
					dbc.Open();
								
				cmdDeleteFileList.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId;
				// @FileList is declared with size -1, an nvarchar(max) parameter, so the whole
				// selection goes in one value.
				cmdDeleteFileList.Parameters["@FileList"].Value = strFileList;
				cmdDeleteFileList.Parameters["@FromDatabase"].Value = chkFromDB.Checked;

				cmdDeleteFileList.ExecuteNonQuery();
                
				if ( (int)cmdDeleteFileList.Parameters["@RETURN_VALUE"].Value == 0 )
					return true;

			}
			catch( System.Exception ex )
			{
				lblError.Text = ex.Message;
				lblError.Visible = true;
			}
			finally
			{
				if ( bOpenConn == false )
					dbc.Close();
			}

			return false;
		}

		/// <summary>
		/// Handles only the header row: the second control in its first cell is cast to Label and
		/// shows the folder's local path when FolderId is given, otherwise the user's root path for
		/// the current project.
		/// </summary>
		private void uwgFiles_ItemDataBound(object sender, System.Web.UI.WebControls.DataGridItemEventArgs e)
		{
			if ( e.Item.ItemType == ListItemType.Header )
			{
				if ( Request["FolderId"] != null )
				{
					daFolderPath.SelectCommand.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId;
					daFolderPath.SelectCommand.Parameters["@FolderId"].Value = Convert.ToInt32(Request["FolderId"]);
					// Only the first returned row is read; an empty result makes the [0] index
					// throw.
					daFolderPath.Fill( dsFolderPath );
					
					// Display Local Path in header.
					((Label)(e.Item.Cells[0].Controls[1])).Text = dsFolderPath.sp_scGetFolderPath[0].Local_Path;
				}
				else
				{
					// Get project base path.
					daUserProjectPath.SelectCommand.Parameters["@UserId"].Value = SourceControl.CurrentUser.UserId;
					daUserProjectPath.SelectCommand.Parameters["@ProjectId"].Value = SourceControl.CurrentProject;
					// As above, the first row's RootPath is used, so at least one row must come
					// back.
					daUserProjectPath.Fill( dsUserProjectPath );

					// Set projects base path in header.
					((Label)(e.Item.Cells[0].Controls[1])).Text = dsUserProjectPath.sp_scUserProjectPathGet[0].RootPath;
				}
			}
		}
	}
}
