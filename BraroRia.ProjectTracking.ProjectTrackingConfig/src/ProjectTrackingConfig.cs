/*
 * A five-tab Windows Forms wizard that collects license, application, e-mail and database
 * settings, checks them, and writes them to a SQL Server database and to Web.config. Main picks
 * the mode from the command line: installation, reconfiguration, or dropping the database on
 * uninstall. On load, SetFields reads Web.config and, when reconfiguring, the stored properties.
 * Each data control's Tag names its ctAppProperty row, so SetFieldValue and SetDbValue read and
 * write the same rows. Finish checks every tab, then InstallDatabase runs the embedded script and
 * the property updates in one transaction before it rewrites Web.config, and CloseApp ends the
 * process with an exit code.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Security.Cryptography;
using System.IO;
using System.Text;
using System.Xml;
using System.Text.RegularExpressions;

namespace BraroRia.ProjectTracking.ProjectTrackingConfig
{

	public class ProjectTrackingConfig : System.Windows.Forms.Form
	{
        private static readonly Regex emailregexp = new Regex(@"^[A-Z0-9\._%-]+@[A-Z0-9\._%-]+\.[A-Z]{2,4}$");
        /// <summary>
        /// The pattern is anchored at both ends, so the whole name must match, not just a prefix.
        /// It is used only through IsDbNameValid.
        /// </summary>
        private static readonly Regex dbnameregexp = new Regex(@"^[A-Za-z][A-Za-z0-9_]*$");

        /// <summary>
        /// A fixed list of offsets from -12 to +13 hours plus +5:30 and +5:45, stored as fractional
        /// hours (5.75 = 5 h 45 min).
        /// </summary>
        public class TimeZones
        {
            /// <summary>
            /// One entry of the time-zone list. The title is shown in the combo box, and the value
            /// text is what SetDbValue stores in ctAppProperty and what SetFieldValue later matches
            /// through SelectedValue.
            /// </summary>
            public class TimeZoneItem
            {
                /// <summary>
                /// This is the text compared against SelectedValue in SetFields and SetFieldValue
                /// and written by SetDbValue, so its format must stay the same as the format of
                /// values already stored.
                /// </summary>
                public string _value;
                public string _title;
                public TimeZoneItem(string title, double val)
                {
                    _title = title;
                    // The value is Convert.ToString of a double, so 0 becomes "0". The current
                    // culture applies, so 5.5 may become "5,5" on a machine that uses a comma
                    // separator.
                    _value = Convert.ToString(val);
                }

                /// <summary>
                /// The combo box binds DisplayMember and ValueMember to these properties. Data
                /// binding looks up properties, not the public fields.
                /// </summary>
                public string Title { get { return _title; } }
                public string Value { get { return _value; } }

            }
            /// <summary>
            /// Entries stay in insertion order, which is also the order the combo box shows them
            /// in.
            /// </summary>
            private ArrayList tzic = new ArrayList();

            /// <summary>
            /// Fills the list in ascending offset order. Each TimeZones instance owns its own list,
            /// so SetFields binds a fresh one each time it runs.
            /// </summary>
            public TimeZones()
            {
                Add(new TimeZoneItem("(GMT-12:00)", -12));
                Add(new TimeZoneItem("(GMT-11:00)", -11));
                Add(new TimeZoneItem("(GMT-10:00)", -10));
                Add(new TimeZoneItem("(GMT-09:00)", -9));
                Add(new TimeZoneItem("(GMT-08:00)", -8));
                Add(new TimeZoneItem("(GMT-07:00)", -7));
                Add(new TimeZoneItem("(GMT-06:00)", -6));
                Add(new TimeZoneItem("(GMT-05:00)", -5));
                Add(new TimeZoneItem("(GMT-04:00)", -4));
                Add(new TimeZoneItem("(GMT-03:00)", -3));
                Add(new TimeZoneItem("(GMT-02:00)", -2));
                Add(new TimeZoneItem("(GMT-01:00)", -1));
                Add(new TimeZoneItem("(GMT) Greenwitch Mean Time", 0));
                Add(new TimeZoneItem("(GMT+01:00)", 1));
                Add(new TimeZoneItem("(GMT+02:00)", 2));
                Add(new TimeZoneItem("(GMT+03:00)", 3));
                Add(new TimeZoneItem("(GMT+04:00)", 4));
                Add(new TimeZoneItem("(GMT+05:00)", 5));
                Add(new TimeZoneItem("(GMT+05:30)", 5.5));
                Add(new TimeZoneItem("(GMT+05:45)", 5.75));
                Add(new TimeZoneItem("(GMT+06:00)", 6));
                Add(new TimeZoneItem("(GMT+07:00)", 7));
                Add(new TimeZoneItem("(GMT+08:00)", 8));
                Add(new TimeZoneItem("(GMT+09:00)", 9));
                Add(new TimeZoneItem("(GMT+10:00)", 10));
                Add(new TimeZoneItem("(GMT+11:00)", 11));
                Add(new TimeZoneItem("(GMT+12:00)", 12));
                Add(new TimeZoneItem("(GMT+13:00)", 13));
            }
            /// <summary>
            /// Returns the internal ArrayList itself rather than a copy, so the combo box is bound
            /// to the same list that Add appends to.
            /// </summary>
            public ArrayList GetTimeZones()
            {
                return tzic;
            }

            public void Add(TimeZoneItem tzi)
            {
                tzic.Add(tzi);
            }
        }
        #region HelpClasses
 		#endregion


		#region Defines
        #endregion

		#region Members
        /// <summary>
        /// 10 lies outside the tab Tag values 1-5, so it never selects a single tab.
        /// </summary>
        private const byte _VALIDATE_ALL_DATA = 10;
        /// <summary>
        /// Holds the single command-line argument in installation mode and stays null in
        /// reconfiguration. SetFields copies it into the application URL box, where null shows as
        /// empty until the stored alias is loaded.
        /// </summary>
        string _vDirName = null;
        /// <summary>
        /// Set by InstallDatabase only after the transaction commits and Web.config is written.
        /// CloseApp reads it to choose between the success codes and -1.
        /// </summary>
        bool _installSuccesfull = false;
        bool _createDatabase = false; // false, create using repair script
        /// <summary>
        /// Decides three things: whether Finish starts enabled, whether the run-after-install check
        /// box is shown, and whether SetFields reads stored values from the database.
        /// </summary>
        bool _isInstalation = false;

        // Define the license key types.
        private const int LICENSE_KEY_PER_SERVER = 1;
        private const int LICENSE_KEY_PER_SEAT = 2;
        private const int LICENSE_KEY_TRIAL = 3;

        // Define the exit codes.
        private const int EXIT_CODE_SUCCESS = 0;
        /// <summary>
        /// Main's uninstall path uses the failure and run-app codes. CloseApp uses all three, and
        /// both pass them to Environment.Exit.
        /// </summary>
        private const int EXIT_CODE_FAILURE = -1;
        private const int EXIT_CODE_RUNAPP = 1;

        private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.TabControl tcSection;
		private System.Windows.Forms.TabPage tpApplication;
		private System.Windows.Forms.TabPage tpEmail;
		private System.Windows.Forms.TabPage tpConfirmation;
		private System.Windows.Forms.TextBox txtHost;
		private System.Windows.Forms.TextBox txtAppAlias;
		private System.Windows.Forms.ComboBox cmbTimeZone;
		private System.Windows.Forms.ComboBox cmbProtokol;
		private System.Windows.Forms.TextBox txtSubsNotif;
		private System.Windows.Forms.TextBox txtBuildNotif;
		private System.Windows.Forms.TextBox txtTaskNotif;
		private System.Windows.Forms.TextBox txtSmtp;
		private System.Windows.Forms.Label label8;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.CheckBox cbSchedulerAutoStart;
		private System.Windows.Forms.Label label12;
		private System.Windows.Forms.Label label11;
		private System.Windows.Forms.Label label10;
		private System.Windows.Forms.Label label9;
		private System.Windows.Forms.RichTextBox txtStatus;
		private System.Windows.Forms.CheckBox cbAuthenticate;
		private System.Windows.Forms.TextBox txtTaskMailUser;
		private System.Windows.Forms.TextBox txtTaskMailPass;
		private System.Windows.Forms.TextBox txtBuildMailPass;
		private System.Windows.Forms.TextBox txtBuildMailUser;
		private System.Windows.Forms.TextBox txtSubsMailPass;
		private System.Windows.Forms.TextBox txtSubsMailUser;
		private System.Windows.Forms.Label label01;
		private System.Windows.Forms.Label label02;
		private System.Windows.Forms.Label label04;
		private System.Windows.Forms.Label label03;
		private System.Windows.Forms.Label label06;
		private System.Windows.Forms.Label label05;
		private System.Windows.Forms.Button btnBack;
        /// <summary>
        /// Holds the connection string read from Web.config, then the one InstallDatabase builds
        /// from the form, then the rewritten string UpdateAppConfig saves.
        /// </summary>
        string _configuredCnString;
        private ProgressBar prgBar;
		private System.Windows.Forms.TabPage tpLicence;
		private System.Windows.Forms.Label label14;
		private System.Windows.Forms.Label label15;
		private System.Windows.Forms.Label label16;
		private System.Windows.Forms.Label label17;
		private System.Windows.Forms.RadioButton rbPerSeat;
		private System.Windows.Forms.RadioButton rbPerServer;
		private System.Windows.Forms.ComboBox cmbNumberOfLicenses;
		private System.Windows.Forms.GroupBox grp2;
		private System.Windows.Forms.TextBox txtFirstName;
		private System.Windows.Forms.TextBox txtLastName;
		private System.Windows.Forms.TextBox txtCompany;
		private System.Windows.Forms.TextBox txtLicenceNum;
		private System.Windows.Forms.Button btnLoadLicence;
		private System.Windows.Forms.OpenFileDialog fdOpen;
		private System.Windows.Forms.GroupBox grpLicenseType;
		private System.Windows.Forms.RadioButton rbTrial;
		private System.Windows.Forms.GroupBox grp3;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.Button btnFinish;
		private System.Windows.Forms.TextBox txtExpireTime;
		private System.Windows.Forms.Label label18;
		private System.Windows.Forms.Label lblExpireTime;
        private System.Windows.Forms.Label lblAsterisk;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.Label label21;
		private System.Windows.Forms.Label label22;
		private System.Windows.Forms.Label label23;
		private System.Windows.Forms.Label label24;
		private System.Windows.Forms.Label label25;
        private GroupBox groupBox1;
        private RadioButton rbSqlAuth;
        private RadioButton rbWinAuth;
        private Label label4;
        private TextBox txtPassword;
        private Label label3;
        private TextBox txtUserId;
        private Label label2;
        private TextBox txtDatabase;
        private Label label1;
        private TextBox txtDbServer;
        private TabPage tpDatabase;
        private Label label26;
        private Label label27;
        private Label label28;
        private Label label29;
        private Label label30;
        private Label label31;
        private Label label32;
		private Button btnCheckEmail;
		private Label lblEmailInfo;
		private Label label33;
		private Label label34;
		private Label label35;
		private Label label36;
		private TextBox txtTaskCommentUser;
        private TextBox txtTaskComment;
        private TextBox txtTaskCommentPassword;
        private ToolTip toolTip1;
        private CheckBox chkRunApp;
        /// <summary>
        /// The designer container that owns the tooltip. Dispose releases it together with the
        /// form.
        /// </summary>
        private IContainer components;
		#endregion

		#region Constructor		
		/// <summary>
		/// Reconfiguration mode: _vDirName stays null, _createDatabase and _isInstalation stay
		/// false, so Finish is usable from the first tab.
		/// </summary>
		public ProjectTrackingConfig()
		{
			InitializeComponent();
		}
        
        /// <summary>
        /// Installation mode: _createDatabase skips the prompts in InstallDatabase, and Finish
        /// stays disabled until the last tab.
        /// </summary>
        public ProjectTrackingConfig(String vDirName) : this()
		{
			_vDirName = vDirName;
            _createDatabase = true;
            _isInstalation = true;

		}
		#endregion

		#region Methods
        /// <summary>
        /// Only the designer container is disposed here, and the tooltip is the one component added
        /// to it. The base class disposes the form's child controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Each tab page's Tag is the number DoValidate switches on. Each data control's Tag is the
		/// ctAppProperty name, optionally followed by '.' and the PropertyGroup.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tcSection = new System.Windows.Forms.TabControl();
            this.tpLicence = new System.Windows.Forms.TabPage();
            this.grp2 = new System.Windows.Forms.GroupBox();
            this.label19 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.lblAsterisk = new System.Windows.Forms.Label();
            this.txtFirstName = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.label16 = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.txtLastName = new System.Windows.Forms.TextBox();
            this.txtCompany = new System.Windows.Forms.TextBox();
            this.grpLicenseType = new System.Windows.Forms.GroupBox();
            this.label20 = new System.Windows.Forms.Label();
            this.rbTrial = new System.Windows.Forms.RadioButton();
            this.rbPerSeat = new System.Windows.Forms.RadioButton();
            this.rbPerServer = new System.Windows.Forms.RadioButton();
            this.label14 = new System.Windows.Forms.Label();
            this.cmbNumberOfLicenses = new System.Windows.Forms.ComboBox();
            this.grp3 = new System.Windows.Forms.GroupBox();
            this.label21 = new System.Windows.Forms.Label();
            this.btnLoadLicence = new System.Windows.Forms.Button();
            this.txtLicenceNum = new System.Windows.Forms.TextBox();
            this.tpDatabase = new System.Windows.Forms.TabPage();
            this.label28 = new System.Windows.Forms.Label();
            this.label27 = new System.Windows.Forms.Label();
            this.label26 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.rbSqlAuth = new System.Windows.Forms.RadioButton();
            this.rbWinAuth = new System.Windows.Forms.RadioButton();
            this.label4 = new System.Windows.Forms.Label();
            this.txtPassword = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtUserId = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtDatabase = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtDbServer = new System.Windows.Forms.TextBox();
            this.tpEmail = new System.Windows.Forms.TabPage();
            this.lblEmailInfo = new System.Windows.Forms.Label();
            this.btnCheckEmail = new System.Windows.Forms.Button();
            this.label22 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label33 = new System.Windows.Forms.Label();
            this.txtTaskCommentUser = new System.Windows.Forms.TextBox();
            this.label34 = new System.Windows.Forms.Label();
            this.txtTaskComment = new System.Windows.Forms.TextBox();
            this.label35 = new System.Windows.Forms.Label();
            this.label36 = new System.Windows.Forms.Label();
            this.txtTaskCommentPassword = new System.Windows.Forms.TextBox();
            this.label25 = new System.Windows.Forms.Label();
            this.label24 = new System.Windows.Forms.Label();
            this.label23 = new System.Windows.Forms.Label();
            this.txtSubsMailUser = new System.Windows.Forms.TextBox();
            this.label05 = new System.Windows.Forms.Label();
            this.txtSubsNotif = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label06 = new System.Windows.Forms.Label();
            this.txtSubsMailPass = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.txtTaskNotif = new System.Windows.Forms.TextBox();
            this.label02 = new System.Windows.Forms.Label();
            this.label04 = new System.Windows.Forms.Label();
            this.txtBuildMailPass = new System.Windows.Forms.TextBox();
            this.txtBuildMailUser = new System.Windows.Forms.TextBox();
            this.label03 = new System.Windows.Forms.Label();
            this.txtTaskMailPass = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.txtTaskMailUser = new System.Windows.Forms.TextBox();
            this.label01 = new System.Windows.Forms.Label();
            this.txtBuildNotif = new System.Windows.Forms.TextBox();
            this.cbAuthenticate = new System.Windows.Forms.CheckBox();
            this.label9 = new System.Windows.Forms.Label();
            this.txtSmtp = new System.Windows.Forms.TextBox();
            this.tpApplication = new System.Windows.Forms.TabPage();
            this.label32 = new System.Windows.Forms.Label();
            this.label31 = new System.Windows.Forms.Label();
            this.label30 = new System.Windows.Forms.Label();
            this.label29 = new System.Windows.Forms.Label();
            this.lblExpireTime = new System.Windows.Forms.Label();
            this.txtExpireTime = new System.Windows.Forms.TextBox();
            this.cmbProtokol = new System.Windows.Forms.ComboBox();
            this.cmbTimeZone = new System.Windows.Forms.ComboBox();
            this.cbSchedulerAutoStart = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtHost = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label5 = new System.Windows.Forms.Label();
            this.txtAppAlias = new System.Windows.Forms.TextBox();
            this.label18 = new System.Windows.Forms.Label();
            this.tpConfirmation = new System.Windows.Forms.TabPage();
            this.chkRunApp = new System.Windows.Forms.CheckBox();
            this.prgBar = new System.Windows.Forms.ProgressBar();
            this.txtStatus = new System.Windows.Forms.RichTextBox();
            this.btnBack = new System.Windows.Forms.Button();
            this.fdOpen = new System.Windows.Forms.OpenFileDialog();
            this.btnFinish = new System.Windows.Forms.Button();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.tcSection.SuspendLayout();
            this.tpLicence.SuspendLayout();
            this.grp2.SuspendLayout();
            this.grpLicenseType.SuspendLayout();
            this.grp3.SuspendLayout();
            this.tpDatabase.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.tpEmail.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tpApplication.SuspendLayout();
            this.tpConfirmation.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnNext
            // 
            this.btnNext.Location = new System.Drawing.Point(240, 392);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new System.Drawing.Size(72, 24);
            this.btnNext.TabIndex = 2;
            this.btnNext.Text = "&Next  >";
            this.btnNext.Click += new System.EventHandler(this.btnNext_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(8, 392);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 24);
            this.btnCancel.TabIndex = 0;
            this.btnCancel.Text = "&Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // tcSection
            // 
            this.tcSection.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.tcSection.Controls.Add(this.tpLicence);
            this.tcSection.Controls.Add(this.tpApplication);
            this.tcSection.Controls.Add(this.tpEmail);
            this.tcSection.Controls.Add(this.tpDatabase);
            this.tcSection.Controls.Add(this.tpConfirmation);
            this.tcSection.Location = new System.Drawing.Point(12, 8);
            this.tcSection.Name = "tcSection";
            this.tcSection.SelectedIndex = 0;
            this.tcSection.Size = new System.Drawing.Size(392, 368);
            this.tcSection.TabIndex = 0;
            this.tcSection.Tag = "";
            this.toolTip1.SetToolTip(this.tcSection, "Select your authentication method");
            this.tcSection.SelectedIndexChanged += new System.EventHandler(this.tcSection_SelectedIndexChanged);
            // 
            // tpLicence
            // 
            this.tpLicence.Controls.Add(this.grp2);
            this.tpLicence.Controls.Add(this.grpLicenseType);
            this.tpLicence.Controls.Add(this.grp3);
            this.tpLicence.Location = new System.Drawing.Point(4, 22);
            this.tpLicence.Name = "tpLicence";
            this.tpLicence.Size = new System.Drawing.Size(384, 342);
            this.tpLicence.TabIndex = 4;
            this.tpLicence.Tag = "5";
            this.tpLicence.Text = "License";
            // 
            // grp2
            // 
            this.grp2.Controls.Add(this.label19);
            this.grp2.Controls.Add(this.label13);
            this.grp2.Controls.Add(this.lblAsterisk);
            this.grp2.Controls.Add(this.txtFirstName);
            this.grp2.Controls.Add(this.label15);
            this.grp2.Controls.Add(this.label16);
            this.grp2.Controls.Add(this.label17);
            this.grp2.Controls.Add(this.txtLastName);
            this.grp2.Controls.Add(this.txtCompany);
            this.grp2.Location = new System.Drawing.Point(8, 108);
            this.grp2.Name = "grp2";
            this.grp2.Size = new System.Drawing.Size(368, 168);
            this.grp2.TabIndex = 1;
            this.grp2.TabStop = false;
            this.grp2.Text = "Customer Information";
            // 
            // label19
            // 
            this.label19.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label19.ForeColor = System.Drawing.Color.Red;
            this.label19.Location = new System.Drawing.Point(352, 48);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(8, 8);
            this.label19.TabIndex = 8;
            this.label19.Text = "*";
            // 
            // label13
            // 
            this.label13.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label13.ForeColor = System.Drawing.Color.Red;
            this.label13.Location = new System.Drawing.Point(352, 96);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(8, 8);
            this.label13.TabIndex = 7;
            this.label13.Text = "*";
            // 
            // lblAsterisk
            // 
            this.lblAsterisk.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.lblAsterisk.ForeColor = System.Drawing.Color.Red;
            this.lblAsterisk.Location = new System.Drawing.Point(352, 144);
            this.lblAsterisk.Name = "lblAsterisk";
            this.lblAsterisk.Size = new System.Drawing.Size(8, 8);
            this.lblAsterisk.TabIndex = 6;
            this.lblAsterisk.Text = "*";
            // 
            // txtFirstName
            // 
            this.txtFirstName.Location = new System.Drawing.Point(8, 40);
            this.txtFirstName.MaxLength = 16;
            this.txtFirstName.Name = "txtFirstName";
            this.txtFirstName.Size = new System.Drawing.Size(344, 20);
            this.txtFirstName.TabIndex = 1;
            this.txtFirstName.Tag = "FirstName";
            this.txtFirstName.Text = "";
            this.toolTip1.SetToolTip(this.txtFirstName, "First name (case sensitive)");
            // 
            // label15
            // 
            this.label15.Location = new System.Drawing.Point(8, 24);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(320, 16);
            this.label15.TabIndex = 0;
            this.label15.Text = "&First Name:";
            this.label15.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label16
            // 
            this.label16.Location = new System.Drawing.Point(8, 72);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(320, 16);
            this.label16.TabIndex = 2;
            this.label16.Text = "&Last Name:";
            this.label16.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label17
            // 
            this.label17.Location = new System.Drawing.Point(8, 120);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(320, 16);
            this.label17.TabIndex = 4;
            this.label17.Text = "C&ompany:";
            this.label17.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtLastName
            // 
            this.txtLastName.Location = new System.Drawing.Point(8, 88);
            this.txtLastName.MaxLength = 16;
            this.txtLastName.Name = "txtLastName";
            this.txtLastName.Size = new System.Drawing.Size(344, 20);
            this.txtLastName.TabIndex = 3;
            this.txtLastName.Tag = "LastName";
            this.txtLastName.Text = "";
            // 
            // txtCompany
            // 
            this.txtCompany.Location = new System.Drawing.Point(8, 136);
            this.txtCompany.MaxLength = 32;
            this.txtCompany.Name = "txtCompany";
            this.txtCompany.Size = new System.Drawing.Size(344, 20);
            this.txtCompany.TabIndex = 5;
            this.txtCompany.Tag = "CompanyName";
            this.txtCompany.Text = "";
            // 
            // grpLicenseType
            // 
            this.grpLicenseType.Controls.Add(this.label20);
            this.grpLicenseType.Controls.Add(this.rbTrial);
            this.grpLicenseType.Controls.Add(this.rbPerSeat);
            this.grpLicenseType.Controls.Add(this.rbPerServer);
            this.grpLicenseType.Controls.Add(this.label14);
            this.grpLicenseType.Controls.Add(this.cmbNumberOfLicenses);
            this.grpLicenseType.Location = new System.Drawing.Point(8, 8);
            this.grpLicenseType.Name = "grpLicenseType";
            this.grpLicenseType.Size = new System.Drawing.Size(368, 96);
            this.grpLicenseType.TabIndex = 0;
            this.grpLicenseType.TabStop = false;
            this.grpLicenseType.Tag = "LicenseType";
            this.grpLicenseType.Text = "License Information";
            // 
            // label20
            // 
            this.label20.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label20.ForeColor = System.Drawing.Color.Red;
            this.label20.Location = new System.Drawing.Point(344, 40);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(16, 8);
            this.label20.TabIndex = 7;
            this.label20.Text = "*";
            // 
            // rbTrial
            // 
            this.rbTrial.Location = new System.Drawing.Point(8, 48);
            this.rbTrial.Name = "rbTrial";
            this.rbTrial.Size = new System.Drawing.Size(88, 16);
            this.rbTrial.TabIndex = 1;
            this.rbTrial.Tag = "0";
            this.rbTrial.Text = "&Trial";
            this.rbTrial.CheckedChanged += new System.EventHandler(this.rbTrial_CheckedChanged);
            // 
            // rbPerSeat
            // 
            this.rbPerSeat.Location = new System.Drawing.Point(8, 72);
            this.rbPerSeat.Name = "rbPerSeat";
            this.rbPerSeat.Size = new System.Drawing.Size(88, 16);
            this.rbPerSeat.TabIndex = 2;
            this.rbPerSeat.Tag = "2";
            this.rbPerSeat.Text = "Per &Seat";
            // 
            // rbPerServer
            // 
            this.rbPerServer.Checked = true;
            this.rbPerServer.Location = new System.Drawing.Point(8, 24);
            this.rbPerServer.Name = "rbPerServer";
            this.rbPerServer.Size = new System.Drawing.Size(88, 16);
            this.rbPerServer.TabIndex = 0;
            this.rbPerServer.TabStop = true;
            this.rbPerServer.Tag = "1";
            this.rbPerServer.Text = "Per Se&rver";
            // 
            // label14
            // 
            this.label14.Location = new System.Drawing.Point(224, 16);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(112, 16);
            this.label14.TabIndex = 3;
            this.label14.Text = "&Number of Licenses:";
            // 
            // cmbNumberOfLicenses
            // 
            this.cmbNumberOfLicenses.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbNumberOfLicenses.Items.AddRange(new object[] {
            "1",
            "5",
            "10",
            "25",
            "50",
            "100",
            "500",
            "1000"});
            this.cmbNumberOfLicenses.Location = new System.Drawing.Point(224, 32);
            this.cmbNumberOfLicenses.Name = "cmbNumberOfLicenses";
            this.cmbNumberOfLicenses.Size = new System.Drawing.Size(120, 21);
            this.cmbNumberOfLicenses.TabIndex = 4;
            this.cmbNumberOfLicenses.Tag = "NumberOfLicenses";
            this.toolTip1.SetToolTip(this.cmbNumberOfLicenses, "Select number of licenses");
            // 
            // grp3
            // 
            this.grp3.Controls.Add(this.label21);
            this.grp3.Controls.Add(this.btnLoadLicence);
            this.grp3.Controls.Add(this.txtLicenceNum);
            this.grp3.Location = new System.Drawing.Point(8, 280);
            this.grp3.Name = "grp3";
            this.grp3.Size = new System.Drawing.Size(368, 56);
            this.grp3.TabIndex = 2;
            this.grp3.TabStop = false;
            this.grp3.Text = "License &Key";
            // 
            // label21
            // 
            this.label21.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label21.ForeColor = System.Drawing.Color.Red;
            this.label21.Location = new System.Drawing.Point(256, 32);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(8, 8);
            this.label21.TabIndex = 7;
            this.label21.Text = "*";
            // 
            // btnLoadLicence
            // 
            this.btnLoadLicence.Location = new System.Drawing.Point(272, 24);
            this.btnLoadLicence.Name = "btnLoadLicence";
            this.btnLoadLicence.Size = new System.Drawing.Size(88, 23);
            this.btnLoadLicence.TabIndex = 1;
            this.btnLoadLicence.Text = "Loa&d from file";
            this.toolTip1.SetToolTip(this.btnLoadLicence, "Load your license key from file");
            this.btnLoadLicence.Click += new System.EventHandler(this.btnLoadLicence_Click);
            // 
            // txtLicenceNum
            // 
            this.txtLicenceNum.Location = new System.Drawing.Point(8, 24);
            this.txtLicenceNum.Name = "txtLicenceNum";
            this.txtLicenceNum.Size = new System.Drawing.Size(248, 20);
            this.txtLicenceNum.TabIndex = 0;
            this.txtLicenceNum.Tag = "LicenseKey";
            this.txtLicenceNum.Text = "";
            this.toolTip1.SetToolTip(this.txtLicenceNum, "Paste you license key");
            // 
            // tpDatabase
            // 
            this.tpDatabase.Controls.Add(this.label28);
            this.tpDatabase.Controls.Add(this.label27);
            this.tpDatabase.Controls.Add(this.label26);
            this.tpDatabase.Controls.Add(this.groupBox1);
            this.tpDatabase.Controls.Add(this.label4);
            this.tpDatabase.Controls.Add(this.txtPassword);
            this.tpDatabase.Controls.Add(this.label3);
            this.tpDatabase.Controls.Add(this.txtUserId);
            this.tpDatabase.Controls.Add(this.label2);
            this.tpDatabase.Controls.Add(this.txtDatabase);
            this.tpDatabase.Controls.Add(this.label1);
            this.tpDatabase.Controls.Add(this.txtDbServer);
            this.tpDatabase.Location = new System.Drawing.Point(4, 22);
            this.tpDatabase.Name = "tpDatabase";
            this.tpDatabase.Size = new System.Drawing.Size(384, 342);
            this.tpDatabase.TabIndex = 0;
            this.tpDatabase.Tag = "1";
            this.tpDatabase.Text = "Database";
            // 
            // label28
            // 
            this.label28.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label28.ForeColor = System.Drawing.Color.Red;
            this.label28.Location = new System.Drawing.Point(304, 248);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(8, 8);
            this.label28.TabIndex = 11;
            this.label28.Text = "*";
            // 
            // label27
            // 
            this.label27.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label27.ForeColor = System.Drawing.Color.Red;
            this.label27.Location = new System.Drawing.Point(304, 200);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(8, 8);
            this.label27.TabIndex = 10;
            this.label27.Text = "*";
            // 
            // label26
            // 
            this.label26.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label26.ForeColor = System.Drawing.Color.Red;
            this.label26.Location = new System.Drawing.Point(304, 152);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(8, 8);
            this.label26.TabIndex = 9;
            this.label26.Text = "*";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.rbSqlAuth);
            this.groupBox1.Controls.Add(this.rbWinAuth);
            this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.groupBox1.Location = new System.Drawing.Point(88, 32);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(216, 72);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Authentication Mode";
            // 
            // rbSqlAuth
            // 
            this.rbSqlAuth.Checked = true;
            this.rbSqlAuth.Location = new System.Drawing.Point(8, 48);
            this.rbSqlAuth.Name = "rbSqlAuth";
            this.rbSqlAuth.Size = new System.Drawing.Size(176, 16);
            this.rbSqlAuth.TabIndex = 0;
            this.rbSqlAuth.TabStop = true;
            this.rbSqlAuth.Text = "S&QL Server";
            // 
            // rbWinAuth
            // 
            this.rbWinAuth.Location = new System.Drawing.Point(8, 24);
            this.rbWinAuth.Name = "rbWinAuth";
            this.rbWinAuth.Size = new System.Drawing.Size(176, 16);
            this.rbWinAuth.TabIndex = 1;
            this.rbWinAuth.Text = "&Windows";
            this.rbWinAuth.CheckedChanged += new System.EventHandler(this.rbWinAuth_CheckedChanged);
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(88, 272);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(216, 16);
            this.label4.TabIndex = 7;
            this.label4.Text = "&Password:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtPassword
            // 
            this.txtPassword.Location = new System.Drawing.Point(88, 288);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new System.Drawing.Size(216, 20);
            this.txtPassword.TabIndex = 8;
            this.txtPassword.Text = "";
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(88, 224);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(216, 16);
            this.label3.TabIndex = 5;
            this.label3.Text = "&User Name:";
            this.label3.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtUserId
            // 
            this.txtUserId.Location = new System.Drawing.Point(88, 240);
            this.txtUserId.Name = "txtUserId";
            this.txtUserId.Size = new System.Drawing.Size(216, 20);
            this.txtUserId.TabIndex = 6;
            this.txtUserId.Text = "";
            this.toolTip1.SetToolTip(this.txtUserId, "Database username");
            // 
            // label2
            // 
            this.label2.Location = new System.Drawing.Point(88, 176);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(216, 16);
            this.label2.TabIndex = 3;
            this.label2.Text = "&Database:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtDatabase
            // 
            this.txtDatabase.Location = new System.Drawing.Point(88, 192);
            this.txtDatabase.Name = "txtDatabase";
            this.txtDatabase.Size = new System.Drawing.Size(216, 20);
            this.txtDatabase.TabIndex = 4;
            this.txtDatabase.Text = "";
            this.toolTip1.SetToolTip(this.txtDatabase, "Database name");
            // 
            // label1
            // 
            this.label1.Location = new System.Drawing.Point(88, 128);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(216, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "&Server:";
            this.label1.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtDbServer
            // 
            this.txtDbServer.BackColor = System.Drawing.Color.White;
            this.txtDbServer.Location = new System.Drawing.Point(88, 144);
            this.txtDbServer.Name = "txtDbServer";
            this.txtDbServer.Size = new System.Drawing.Size(216, 20);
            this.txtDbServer.TabIndex = 2;
            this.txtDbServer.Text = "";
            this.toolTip1.SetToolTip(this.txtDbServer, "Database server name or IP address");
            // 
            // tpEmail
            // 
            this.tpEmail.Controls.Add(this.lblEmailInfo);
            this.tpEmail.Controls.Add(this.btnCheckEmail);
            this.tpEmail.Controls.Add(this.label22);
            this.tpEmail.Controls.Add(this.groupBox2);
            this.tpEmail.Controls.Add(this.cbAuthenticate);
            this.tpEmail.Controls.Add(this.label9);
            this.tpEmail.Controls.Add(this.txtSmtp);
            this.tpEmail.Location = new System.Drawing.Point(4, 22);
            this.tpEmail.Name = "tpEmail";
            this.tpEmail.Size = new System.Drawing.Size(384, 342);
            this.tpEmail.TabIndex = 2;
            this.tpEmail.Tag = "3";
            this.tpEmail.Text = "Email";
            this.tpEmail.Visible = false;
            // 
            // lblEmailInfo
            // 
            this.lblEmailInfo.Location = new System.Drawing.Point(16, 280);
            this.lblEmailInfo.Name = "lblEmailInfo";
            this.lblEmailInfo.Size = new System.Drawing.Size(200, 56);
            this.lblEmailInfo.TabIndex = 24;
            // 
            // btnCheckEmail
            // 
            this.btnCheckEmail.Location = new System.Drawing.Point(264, 296);
            this.btnCheckEmail.Name = "btnCheckEmail";
            this.btnCheckEmail.Size = new System.Drawing.Size(104, 23);
            this.btnCheckEmail.TabIndex = 15;
            this.btnCheckEmail.Text = "Test &email";
            this.toolTip1.SetToolTip(this.btnCheckEmail, "Run e-mail server check");
            this.btnCheckEmail.Click += new System.EventHandler(this.btnCheckEmail_Click);
            // 
            // label22
            // 
            this.label22.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label22.ForeColor = System.Drawing.Color.Red;
            this.label22.Location = new System.Drawing.Point(16, 30);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(8, 8);
            this.label22.TabIndex = 22;
            this.label22.Text = "*";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label33);
            this.groupBox2.Controls.Add(this.txtTaskCommentUser);
            this.groupBox2.Controls.Add(this.label34);
            this.groupBox2.Controls.Add(this.txtTaskComment);
            this.groupBox2.Controls.Add(this.label35);
            this.groupBox2.Controls.Add(this.label36);
            this.groupBox2.Controls.Add(this.txtTaskCommentPassword);
            this.groupBox2.Controls.Add(this.label25);
            this.groupBox2.Controls.Add(this.label24);
            this.groupBox2.Controls.Add(this.label23);
            this.groupBox2.Controls.Add(this.txtSubsMailUser);
            this.groupBox2.Controls.Add(this.label05);
            this.groupBox2.Controls.Add(this.txtSubsNotif);
            this.groupBox2.Controls.Add(this.label12);
            this.groupBox2.Controls.Add(this.label06);
            this.groupBox2.Controls.Add(this.txtSubsMailPass);
            this.groupBox2.Controls.Add(this.label10);
            this.groupBox2.Controls.Add(this.txtTaskNotif);
            this.groupBox2.Controls.Add(this.label02);
            this.groupBox2.Controls.Add(this.label04);
            this.groupBox2.Controls.Add(this.txtBuildMailPass);
            this.groupBox2.Controls.Add(this.txtBuildMailUser);
            this.groupBox2.Controls.Add(this.label03);
            this.groupBox2.Controls.Add(this.txtTaskMailPass);
            this.groupBox2.Controls.Add(this.label11);
            this.groupBox2.Controls.Add(this.txtTaskMailUser);
            this.groupBox2.Controls.Add(this.label01);
            this.groupBox2.Controls.Add(this.txtBuildNotif);
            this.groupBox2.Location = new System.Drawing.Point(8, 64);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(368, 208);
            this.groupBox2.TabIndex = 21;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Send e-Mail Notifications For";
            // 
            // label33
            // 
            this.label33.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label33.ForeColor = System.Drawing.Color.Red;
            this.label33.Location = new System.Drawing.Point(8, 126);
            this.label33.Name = "label33";
            this.label33.Size = new System.Drawing.Size(8, 8);
            this.label33.TabIndex = 30;
            this.label33.Text = "*";
            // 
            // txtTaskCommentUser
            // 
            this.txtTaskCommentUser.Enabled = false;
            this.txtTaskCommentUser.Location = new System.Drawing.Point(200, 120);
            this.txtTaskCommentUser.Name = "txtTaskCommentUser";
            this.txtTaskCommentUser.Size = new System.Drawing.Size(80, 20);
            this.txtTaskCommentUser.TabIndex = 10;
            this.txtTaskCommentUser.Tag = "Email_UserName.Comment";
            this.txtTaskCommentUser.Text = "";
            // 
            // label34
            // 
            this.label34.Enabled = false;
            this.label34.Location = new System.Drawing.Point(200, 104);
            this.label34.Name = "label34";
            this.label34.Size = new System.Drawing.Size(80, 16);
            this.label34.TabIndex = 26;
            this.label34.Text = "User Name:";
            this.label34.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtTaskComment
            // 
            this.txtTaskComment.Location = new System.Drawing.Point(16, 120);
            this.txtTaskComment.Name = "txtTaskComment";
            this.txtTaskComment.Size = new System.Drawing.Size(184, 20);
            this.txtTaskComment.TabIndex = 9;
            this.txtTaskComment.Tag = "Email_From.Comment";
            this.txtTaskComment.Text = "";
            // 
            // label35
            // 
            this.label35.Location = new System.Drawing.Point(16, 104);
            this.label35.Name = "label35";
            this.label35.Size = new System.Drawing.Size(136, 16);
            this.label35.TabIndex = 24;
            this.label35.Text = "Task &Comment:";
            this.label35.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label36
            // 
            this.label36.Enabled = false;
            this.label36.Location = new System.Drawing.Point(280, 104);
            this.label36.Name = "label36";
            this.label36.Size = new System.Drawing.Size(80, 16);
            this.label36.TabIndex = 28;
            this.label36.Text = "Password:";
            this.label36.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtTaskCommentPassword
            // 
            this.txtTaskCommentPassword.Enabled = false;
            this.txtTaskCommentPassword.Location = new System.Drawing.Point(280, 120);
            this.txtTaskCommentPassword.Name = "txtTaskCommentPassword";
            this.txtTaskCommentPassword.PasswordChar = '*';
            this.txtTaskCommentPassword.Size = new System.Drawing.Size(80, 20);
            this.txtTaskCommentPassword.TabIndex = 11;
            this.txtTaskCommentPassword.Tag = "Email_UserPassword.Comment";
            this.txtTaskCommentPassword.Text = "";
            // 
            // label25
            // 
            this.label25.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label25.ForeColor = System.Drawing.Color.Red;
            this.label25.Location = new System.Drawing.Point(8, 86);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(8, 8);
            this.label25.TabIndex = 23;
            this.label25.Text = "*";
            // 
            // label24
            // 
            this.label24.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label24.ForeColor = System.Drawing.Color.Red;
            this.label24.Location = new System.Drawing.Point(8, 46);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(8, 8);
            this.label24.TabIndex = 22;
            this.label24.Text = "*";
            // 
            // label23
            // 
            this.label23.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label23.ForeColor = System.Drawing.Color.Red;
            this.label23.Location = new System.Drawing.Point(8, 166);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(8, 8);
            this.label23.TabIndex = 21;
            this.label23.Text = "*";
            // 
            // txtSubsMailUser
            // 
            this.txtSubsMailUser.Enabled = false;
            this.txtSubsMailUser.Location = new System.Drawing.Point(200, 80);
            this.txtSubsMailUser.Name = "txtSubsMailUser";
            this.txtSubsMailUser.Size = new System.Drawing.Size(80, 20);
            this.txtSubsMailUser.TabIndex = 7;
            this.txtSubsMailUser.Tag = "Email_UserName.Subscription";
            this.txtSubsMailUser.Text = "";
            // 
            // label05
            // 
            this.label05.Enabled = false;
            this.label05.Location = new System.Drawing.Point(200, 64);
            this.label05.Name = "label05";
            this.label05.Size = new System.Drawing.Size(80, 16);
            this.label05.TabIndex = 17;
            this.label05.Text = "User Name:";
            this.label05.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtSubsNotif
            // 
            this.txtSubsNotif.Location = new System.Drawing.Point(16, 80);
            this.txtSubsNotif.Name = "txtSubsNotif";
            this.txtSubsNotif.Size = new System.Drawing.Size(184, 20);
            this.txtSubsNotif.TabIndex = 6;
            this.txtSubsNotif.Tag = "Email_From.Subscription";
            this.txtSubsNotif.Text = "";
            // 
            // label12
            // 
            this.label12.Location = new System.Drawing.Point(16, 64);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(136, 16);
            this.label12.TabIndex = 15;
            this.label12.Text = "Subscri&ption Notifications:";
            this.label12.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label06
            // 
            this.label06.Enabled = false;
            this.label06.Location = new System.Drawing.Point(280, 64);
            this.label06.Name = "label06";
            this.label06.Size = new System.Drawing.Size(80, 16);
            this.label06.TabIndex = 19;
            this.label06.Text = "Password:";
            this.label06.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtSubsMailPass
            // 
            this.txtSubsMailPass.Enabled = false;
            this.txtSubsMailPass.Location = new System.Drawing.Point(280, 80);
            this.txtSubsMailPass.Name = "txtSubsMailPass";
            this.txtSubsMailPass.PasswordChar = '*';
            this.txtSubsMailPass.Size = new System.Drawing.Size(80, 20);
            this.txtSubsMailPass.TabIndex = 8;
            this.txtSubsMailPass.Tag = "Email_UserPassword.Subscription";
            this.txtSubsMailPass.Text = "";
            // 
            // label10
            // 
            this.label10.Location = new System.Drawing.Point(16, 144);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(104, 16);
            this.label10.TabIndex = 3;
            this.label10.Text = "&Task Assignment:";
            this.label10.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtTaskNotif
            // 
            this.txtTaskNotif.Location = new System.Drawing.Point(16, 160);
            this.txtTaskNotif.Name = "txtTaskNotif";
            this.txtTaskNotif.Size = new System.Drawing.Size(184, 20);
            this.txtTaskNotif.TabIndex = 12;
            this.txtTaskNotif.Tag = "Email_From.Assignment";
            this.txtTaskNotif.Text = "";
            // 
            // label02
            // 
            this.label02.Enabled = false;
            this.label02.Location = new System.Drawing.Point(280, 144);
            this.label02.Name = "label02";
            this.label02.Size = new System.Drawing.Size(80, 16);
            this.label02.TabIndex = 7;
            this.label02.Text = "Password:";
            this.label02.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // label04
            // 
            this.label04.Enabled = false;
            this.label04.Location = new System.Drawing.Point(280, 24);
            this.label04.Name = "label04";
            this.label04.Size = new System.Drawing.Size(80, 16);
            this.label04.TabIndex = 13;
            this.label04.Text = "Password:";
            this.label04.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtBuildMailPass
            // 
            this.txtBuildMailPass.Enabled = false;
            this.txtBuildMailPass.Location = new System.Drawing.Point(280, 40);
            this.txtBuildMailPass.Name = "txtBuildMailPass";
            this.txtBuildMailPass.PasswordChar = '*';
            this.txtBuildMailPass.Size = new System.Drawing.Size(80, 20);
            this.txtBuildMailPass.TabIndex = 5;
            this.txtBuildMailPass.Tag = "Email_UserPassword.Build";
            this.txtBuildMailPass.Text = "";
            // 
            // txtBuildMailUser
            // 
            this.txtBuildMailUser.Enabled = false;
            this.txtBuildMailUser.Location = new System.Drawing.Point(200, 40);
            this.txtBuildMailUser.Name = "txtBuildMailUser";
            this.txtBuildMailUser.Size = new System.Drawing.Size(80, 20);
            this.txtBuildMailUser.TabIndex = 4;
            this.txtBuildMailUser.Tag = "Email_UserName.Build";
            this.txtBuildMailUser.Text = "";
            // 
            // label03
            // 
            this.label03.Enabled = false;
            this.label03.Location = new System.Drawing.Point(200, 24);
            this.label03.Name = "label03";
            this.label03.Size = new System.Drawing.Size(80, 16);
            this.label03.TabIndex = 11;
            this.label03.Text = "User Name:";
            this.label03.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtTaskMailPass
            // 
            this.txtTaskMailPass.Enabled = false;
            this.txtTaskMailPass.Location = new System.Drawing.Point(280, 160);
            this.txtTaskMailPass.Name = "txtTaskMailPass";
            this.txtTaskMailPass.PasswordChar = '*';
            this.txtTaskMailPass.Size = new System.Drawing.Size(80, 20);
            this.txtTaskMailPass.TabIndex = 14;
            this.txtTaskMailPass.Tag = "Email_UserPassword.Assignment";
            this.txtTaskMailPass.Text = "";
            // 
            // label11
            // 
            this.label11.Location = new System.Drawing.Point(16, 24);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(112, 16);
            this.label11.TabIndex = 9;
            this.label11.Text = "B&uild Notifications:";
            this.label11.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtTaskMailUser
            // 
            this.txtTaskMailUser.Enabled = false;
            this.txtTaskMailUser.Location = new System.Drawing.Point(200, 160);
            this.txtTaskMailUser.Name = "txtTaskMailUser";
            this.txtTaskMailUser.Size = new System.Drawing.Size(80, 20);
            this.txtTaskMailUser.TabIndex = 13;
            this.txtTaskMailUser.Tag = "Email_UserName.Assignment";
            this.txtTaskMailUser.Text = "";
            // 
            // label01
            // 
            this.label01.Enabled = false;
            this.label01.Location = new System.Drawing.Point(200, 144);
            this.label01.Name = "label01";
            this.label01.Size = new System.Drawing.Size(80, 16);
            this.label01.TabIndex = 5;
            this.label01.Text = "User Name:";
            this.label01.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtBuildNotif
            // 
            this.txtBuildNotif.Location = new System.Drawing.Point(16, 40);
            this.txtBuildNotif.Name = "txtBuildNotif";
            this.txtBuildNotif.Size = new System.Drawing.Size(184, 20);
            this.txtBuildNotif.TabIndex = 3;
            this.txtBuildNotif.Tag = "Email_From.Build";
            this.txtBuildNotif.Text = "";
            // 
            // cbAuthenticate
            // 
            this.cbAuthenticate.Location = new System.Drawing.Point(224, 24);
            this.cbAuthenticate.Name = "cbAuthenticate";
            this.cbAuthenticate.Size = new System.Drawing.Size(152, 16);
            this.cbAuthenticate.TabIndex = 2;
            this.cbAuthenticate.Tag = "SMTPAuthRequired";
            this.cbAuthenticate.Text = "Requires &Authentication";
            this.toolTip1.SetToolTip(this.cbAuthenticate, "Check if your smtp server requires authentication");
            this.cbAuthenticate.CheckedChanged += new System.EventHandler(this.cbAuthenticate_CheckedChanged);
            // 
            // label9
            // 
            this.label9.Location = new System.Drawing.Point(24, 8);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(80, 16);
            this.label9.TabIndex = 0;
            this.label9.Text = "SMTP &Server:";
            this.label9.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtSmtp
            // 
            this.txtSmtp.Location = new System.Drawing.Point(24, 24);
            this.txtSmtp.Name = "txtSmtp";
            this.txtSmtp.Size = new System.Drawing.Size(184, 20);
            this.txtSmtp.TabIndex = 1;
            this.txtSmtp.Tag = "SMTPServer";
            this.txtSmtp.Text = "";
            this.toolTip1.SetToolTip(this.txtSmtp, "SMTP server for sending notifications");
            // 
            // tpApplication
            // 
            this.tpApplication.Controls.Add(this.label32);
            this.tpApplication.Controls.Add(this.label31);
            this.tpApplication.Controls.Add(this.label30);
            this.tpApplication.Controls.Add(this.label29);
            this.tpApplication.Controls.Add(this.lblExpireTime);
            this.tpApplication.Controls.Add(this.txtExpireTime);
            this.tpApplication.Controls.Add(this.cmbProtokol);
            this.tpApplication.Controls.Add(this.cmbTimeZone);
            this.tpApplication.Controls.Add(this.cbSchedulerAutoStart);
            this.tpApplication.Controls.Add(this.label8);
            this.tpApplication.Controls.Add(this.txtHost);
            this.tpApplication.Controls.Add(this.label7);
            this.tpApplication.Controls.Add(this.label6);
            this.tpApplication.Controls.Add(this.label5);
            this.tpApplication.Controls.Add(this.txtAppAlias);
            this.tpApplication.Controls.Add(this.label18);
            this.tpApplication.Location = new System.Drawing.Point(4, 22);
            this.tpApplication.Name = "tpApplication";
            this.tpApplication.Size = new System.Drawing.Size(384, 342);
            this.tpApplication.TabIndex = 1;
            this.tpApplication.Tag = "2";
            this.tpApplication.Text = "Application";
            this.tpApplication.Visible = false;
            // 
            // label32
            // 
            this.label32.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label32.ForeColor = System.Drawing.Color.Red;
            this.label32.Location = new System.Drawing.Point(304, 312);
            this.label32.Name = "label32";
            this.label32.Size = new System.Drawing.Size(8, 8);
            this.label32.TabIndex = 15;
            this.label32.Text = "*";
            this.label32.Visible = false;
            // 
            // label31
            // 
            this.label31.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label31.ForeColor = System.Drawing.Color.Red;
            this.label31.Location = new System.Drawing.Point(304, 272);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size(8, 8);
            this.label31.TabIndex = 14;
            this.label31.Text = "*";
            this.label31.Visible = false;
            // 
            // label30
            // 
            this.label30.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label30.ForeColor = System.Drawing.Color.Red;
            this.label30.Location = new System.Drawing.Point(304, 120);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(8, 8);
            this.label30.TabIndex = 13;
            this.label30.Text = "*";
            // 
            // label29
            // 
            this.label29.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.label29.ForeColor = System.Drawing.Color.Red;
            this.label29.Location = new System.Drawing.Point(304, 72);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(8, 8);
            this.label29.TabIndex = 12;
            this.label29.Text = "*";
            // 
            // lblExpireTime
            // 
            this.lblExpireTime.Location = new System.Drawing.Point(88, 151);
            this.lblExpireTime.Name = "lblExpireTime";
            this.lblExpireTime.Size = new System.Drawing.Size(144, 16);
            this.lblExpireTime.TabIndex = 8;
            this.lblExpireTime.Text = "&Log-off inactive users after:";
            this.lblExpireTime.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtExpireTime
            // 
            this.txtExpireTime.Location = new System.Drawing.Point(232, 149);
            this.txtExpireTime.Name = "txtExpireTime";
            this.txtExpireTime.Size = new System.Drawing.Size(40, 20);
            this.txtExpireTime.TabIndex = 9;
            this.txtExpireTime.Tag = "Host";
            this.txtExpireTime.Text = "0";
            this.txtExpireTime.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.txtExpireTime.TextChanged += new System.EventHandler(this.txtExpiryTime_TextChanged);
            // 
            // cmbProtokol
            // 
            this.cmbProtokol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbProtokol.Items.AddRange(new object[] {
            "http://",
            "https://"});
            this.cmbProtokol.Location = new System.Drawing.Point(88, 304);
            this.cmbProtokol.Name = "cmbProtokol";
            this.cmbProtokol.Size = new System.Drawing.Size(216, 21);
            this.cmbProtokol.TabIndex = 5;
            this.cmbProtokol.Tag = "Protokol";
            this.cmbProtokol.Visible = false;
            // 
            // cmbTimeZone
            // 
            this.cmbTimeZone.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTimeZone.Location = new System.Drawing.Point(88, 112);
            this.cmbTimeZone.Name = "cmbTimeZone";
            this.cmbTimeZone.Size = new System.Drawing.Size(216, 21);
            this.cmbTimeZone.TabIndex = 3;
            this.cmbTimeZone.Tag = "ServerTimeZone";
            // 
            // cbSchedulerAutoStart
            // 
            this.cbSchedulerAutoStart.Location = new System.Drawing.Point(88, 224);
            this.cbSchedulerAutoStart.Name = "cbSchedulerAutoStart";
            this.cbSchedulerAutoStart.Size = new System.Drawing.Size(192, 16);
            this.cbSchedulerAutoStart.TabIndex = 11;
            this.cbSchedulerAutoStart.Text = "&Subscription scheduler auto start";
            this.cbSchedulerAutoStart.Visible = false;
            // 
            // label8
            // 
            this.label8.Location = new System.Drawing.Point(88, 240);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(216, 16);
            this.label8.TabIndex = 6;
            this.label8.Text = "&Host:";
            this.label8.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.label8.Visible = false;
            // 
            // txtHost
            // 
            this.txtHost.Location = new System.Drawing.Point(88, 264);
            this.txtHost.Name = "txtHost";
            this.txtHost.Size = new System.Drawing.Size(216, 20);
            this.txtHost.TabIndex = 7;
            this.txtHost.Tag = "Host";
            this.txtHost.Text = "";
            this.txtHost.Visible = false;
            // 
            // label7
            // 
            this.label7.Location = new System.Drawing.Point(88, 288);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(216, 16);
            this.label7.TabIndex = 4;
            this.label7.Text = "&Protocol:";
            this.label7.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this.label7.Visible = false;
            // 
            // label6
            // 
            this.label6.Location = new System.Drawing.Point(88, 96);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(120, 16);
            this.label6.TabIndex = 2;
            this.label6.Text = "Server Time &Zone:";
            this.label6.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(88, 48);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(136, 16);
            this.label5.TabIndex = 0;
            this.label5.Text = "&Application URL:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // txtAppAlias
            // 
            this.txtAppAlias.Location = new System.Drawing.Point(88, 64);
            this.txtAppAlias.Name = "txtAppAlias";
            this.txtAppAlias.Size = new System.Drawing.Size(216, 20);
            this.txtAppAlias.TabIndex = 1;
            this.txtAppAlias.Tag = "Application_Alias";
            this.txtAppAlias.Text = "";
            // 
            // label18
            // 
            this.label18.Location = new System.Drawing.Point(280, 152);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(24, 14);
            this.label18.TabIndex = 10;
            this.label18.Text = "min.";
            this.label18.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // tpConfirmation
            // 
            this.tpConfirmation.Controls.Add(this.chkRunApp);
            this.tpConfirmation.Controls.Add(this.prgBar);
            this.tpConfirmation.Controls.Add(this.txtStatus);
            this.tpConfirmation.Location = new System.Drawing.Point(4, 22);
            this.tpConfirmation.Name = "tpConfirmation";
            this.tpConfirmation.Size = new System.Drawing.Size(384, 342);
            this.tpConfirmation.TabIndex = 3;
            this.tpConfirmation.Tag = "4";
            this.tpConfirmation.Text = "Confirmation";
            this.tpConfirmation.Visible = false;
            // 
            // chkRunApp
            // 
            this.chkRunApp.Location = new System.Drawing.Point(8, 296);
            this.chkRunApp.Name = "chkRunApp";
            this.chkRunApp.Size = new System.Drawing.Size(240, 16);
            this.chkRunApp.TabIndex = 2;
            this.chkRunApp.Text = "Run ProjectTracking.NET after installation";
            this.toolTip1.SetToolTip(this.chkRunApp, "Check to run application after successful installation");
            // 
            // prgBar
            // 
            this.prgBar.Location = new System.Drawing.Point(8, 312);
            this.prgBar.Name = "prgBar";
            this.prgBar.Size = new System.Drawing.Size(368, 23);
            this.prgBar.Step = 1;
            this.prgBar.TabIndex = 1;
            this.prgBar.Visible = false;
            // 
            // txtStatus
            // 
            this.txtStatus.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.txtStatus.DetectUrls = false;
            this.txtStatus.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
            this.txtStatus.Location = new System.Drawing.Point(8, 8);
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.txtStatus.Size = new System.Drawing.Size(368, 280);
            this.txtStatus.TabIndex = 0;
            this.txtStatus.Tag = "4";
            this.txtStatus.Text = "";
            // 
            // btnBack
            // 
            this.btnBack.Location = new System.Drawing.Point(168, 392);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new System.Drawing.Size(72, 24);
            this.btnBack.TabIndex = 1;
            this.btnBack.Text = "<  &Back";
            this.btnBack.Click += new System.EventHandler(this.btnBack_Click);
            // 
            // fdOpen
            // 
            this.fdOpen.DefaultExt = "txt";
            this.fdOpen.FileName = "ProjectTracking License Key";
            this.fdOpen.Title = "Select file to load your licence key from";
            // 
            // btnFinish
            // 
            this.btnFinish.Enabled = false;
            this.btnFinish.Location = new System.Drawing.Point(320, 392);
            this.btnFinish.Name = "btnFinish";
            this.btnFinish.Size = new System.Drawing.Size(80, 24);
            this.btnFinish.TabIndex = 20;
            this.btnFinish.Text = "Finis&h";
            this.btnFinish.Click += new System.EventHandler(this.btnFinish_Click);
            // 
            // ProjectTrackingConfig
            // 
            this.AcceptButton = this.btnNext;
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(418, 423);
            this.ControlBox = false;
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.tcSection);
            this.Controls.Add(this.btnFinish);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "ProjectTrackingConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ProjectTracking.NET Configuration";
            this.Load += new System.EventHandler(this.PTConfig_Load);
            this.tcSection.ResumeLayout(false);
            this.tpLicence.ResumeLayout(false);
            this.grp2.ResumeLayout(false);
            this.grpLicenseType.ResumeLayout(false);
            this.grp3.ResumeLayout(false);
            this.tpDatabase.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.tpEmail.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.tpApplication.ResumeLayout(false);
            this.tpConfirmation.ResumeLayout(false);
            this.ResumeLayout(false);

		}

        /// <summary>
        /// One argument starts installation mode with that argument as _vDirName. Two or more start
        /// the uninstall, with the first argument as the folder holding Web.config. No arguments
        /// start reconfiguration.
        /// </summary>
        [STAThread]
 		static void Main(string[] arg)
		{
			// A null array and an empty array both fall through to the final else and open the
			// wizard in reconfiguration mode.
			if(arg != null && arg.Length > 0)
			{
				// Exactly one argument selects installation. Two or more select uninstall, where
				// only the first argument is read and the rest are ignored.
				if(arg.Length == 1)
				{
                    // used as setup, after web setup create application folder in temp location where will install web and then runs this program, help for web setup
                    Application.Run(new ProjectTrackingConfig(arg[0]));
				}
                else
                {
                    // used on deinstall
                    if (DropDatabaseOnUninstall(arg[0]))
                        Environment.Exit(EXIT_CODE_RUNAPP); // exit code 1 run ProjectTracking.NET, db dropped successfully
                    else
                        Environment.Exit(EXIT_CODE_FAILURE); // exit code -1 db not dropped! 

                }
			}else
				Application.Run(new ProjectTrackingConfig());
		}

        // sets default form fields
		private void SetFields()
		{
			// An exception in any step below, such as a missing or malformed Web.config in
			// SetAppConfigFields, skips the remaining steps and is shown in the message box at the
			// end.
			try
			{
                TimeZones tzs = new TimeZones();
                // Binds a new TimeZones list. The display and value member names set next refer to
                // the TimeZoneItem properties, not its fields.
                cmbTimeZone.DataSource = tzs.GetTimeZones();
                // These strings must match the TimeZoneItem property names exactly, because data
                // binding looks the properties up by name at run time.
                cmbTimeZone.DisplayMember = "Title";
                cmbTimeZone.ValueMember = "Value";
                // "0" selects the GMT entry.
                cmbTimeZone.SelectedValue = "0";
                cmbProtokol.SelectedIndex = 0;

                // When reconfiguring, Finish works from any tab. During installation it is enabled
                // only on the last tab, after all tabs validate.
                btnFinish.Enabled = !_isInstalation;
                // The first tab is shown at start, so Back starts disabled.
                // tcSection_SelectedIndexChanged keeps Back and Next in step after that.
                btnBack.Enabled = false;
                txtAppAlias.Text = _vDirName; 
                txtHost.Text = System.Environment.MachineName;

                // This must run before the database read below, since it fills
                // _configuredCnString.
                SetAppConfigFields();

                // The option to launch the application is offered only during installation.
                // CloseApp reads it only after a successful install.
                chkRunApp.Visible = _isInstalation;

                // Only reconfiguration reads stored values. An installation starts from the config
                // file and the defaults.
                if (!_isInstalation)
                {
                    SqlConnection cn = null;
                    try
                    {
                        // If Web.config had no ConnectionString key, this string is still null,
                        // and opening fails into the catch below, which ignores the error.
                        cn = new SqlConnection(_configuredCnString);
                        if (cn.State != ConnectionState.Open)
                            cn.Open();
                        SetDatabaseFields(cn);
                    }
                    catch (Exception ex)
                    {
                        // A failure to connect is ignored so the wizard still opens with the
                        // values taken from Web.config.
                        string s = ex.Message;
                    }
                    finally
                    {
                        // Close runs even when Open failed. Closing a SqlConnection that never
                        // opened does not throw.
                        if (cn != null)
                            cn.Close();
                    }
                }
                txtDbServer.Focus();
                txtDbServer.SelectAll();
			}
			catch(Exception x)
			{
				// Only the message is shown. The wizard still opens with whatever fields were
				// filled before the failure.
				MessageBox.Show(this,x.Message,this.Text);
			}
		}

        /// <summary>
        /// Reads the connection string and the scheduler and expiry settings from the Web.config
        /// next to the executable. It also sets _configuredCnString, which SetFields needs before
        /// it reads the database.
        /// </summary>
        private void SetAppConfigFields()
        {
            XmlDocument doc = new XmlDocument();
            // StartupPath is the folder of the running executable. Load throws if Web.config is
            // missing there, and SetFields reports that error.
            doc.Load(System.Windows.Forms.Application.StartupPath + @"\Web.config");

            // The element indexers return null when configuration or appSettings is missing, and
            // the foreach then throws. Comment and whitespace nodes are passed over by the "add"
            // test below.
            foreach (XmlNode n in doc["configuration"]["appSettings"])
            {
                // xml node ?
                if (n.Name == "add")
                {
                    // Every add element is expected to carry a key attribute. If one lacks it,
                    // GetNamedItem returns null and reading Value throws, which ends the read.
                    if (n.Attributes.GetNamedItem("key").Value == "ConnectionString")
                    {
                        XmlAttribute a = (XmlAttribute)n.Attributes.GetNamedItem("value");
                        string s = a.Value;
                        // The whole string is kept as it is for the connection SetFields opens.
                        // The parsing below only fills the form.
                        _configuredCnString = s;

                        // A trailing ';' leaves an empty last piece: "server=A;database=pt;"
                        // splits into "server=A", "database=pt" and "", and the length check skips
                        // the empty one.
                        string[] items = s.Split(";".ToCharArray());
                        bool found = false;
                        foreach (string cnItem in items)
                        {
                            if (cnItem.Trim().Length > 0)
                            {
                                // Keys match only exactly as written, in lower case ("server", not
                                // "Server" or "Data Source"). A value containing '=' is cut at the
                                // first '='. A part with no '=' throws, and SetFields catches and
                                // shows that error.
                                string key = cnItem.Split("=".ToCharArray())[0];
                                string val = cnItem.Split("=".ToCharArray())[1];

                                // Neither the key nor the value is trimmed. "server =A" matches no
                                // case, and "server= A" puts " A" in the box. Other keys are left
                                // out of the form but stay in _configuredCnString.
                                switch (key)
                                {
                                    case "server":
                                        txtDbServer.Text = val;
                                        break;

                                    case "database":
                                        txtDatabase.Text = val;
                                        break;

                                    case "uid":
                                        txtUserId.Text = val;
                                        break;

                                    case "pwd":
                                        txtPassword.Text = val;
                                        break;

                                    case "integrated security":
                                        // found records that the key was present at all, even when
                                        // its value leads to SQL Server authentication.
                                        found = true;
                                        // "SSPI", "true" or "yes", in any case, select Windows
                                        // authentication. Any other value, or a missing key,
                                        // selects SQL Server authentication.
                                        if (val.ToLower().Equals("sspi") || val.ToLower().Equals("true") || val.ToLower().Equals("yes"))
                                            rbWinAuth.Checked = true;
                                        else
                                            rbSqlAuth.Checked = true;
                                        break;
                                }
                            }
                        }
                        if (!found)
                            rbSqlAuth.Checked = true;
                    }
                    else if (n.Attributes.GetNamedItem("key").Value == "AutostartScheduler")
                    {
                        // The comparison is exact, so only lower-case "true" checks the box.
                        // "True" or "1" leave it unchecked.
                        cbSchedulerAutoStart.Checked = (n.Attributes.GetNamedItem("value").Value == "true");
                    }
                    else if (n.Attributes.GetNamedItem("key").Value == "ExpiryTime")
                    {
                        // Assigning Text raises txtExpiryTime_TextChanged. A non-integer value
                        // from the file therefore shows a message box and is replaced by 15.
                        txtExpireTime.Text = n.Attributes.GetNamedItem("value").Value;
                    }

                }
            }
        }
        /// <summary>
        /// An exception in any read ends the load, and SetFields ignores it. Later fields then keep
        /// their config-file or default values.
        /// </summary>
        private void SetDatabaseFields(SqlConnection cn)
        {
            // The license type loads before the name, company and key boxes. Checking the Trial
            // button fills those boxes with "Trial", and the reads that follow replace that text
            // with the stored values.
            SetFieldValue(grpLicenseType, cn);
            SetFieldValue(cmbNumberOfLicenses, cn);
            SetFieldValue(txtLicenceNum, cn);
            SetFieldValue(txtFirstName, cn);
            SetFieldValue(txtLastName, cn);
            SetFieldValue(txtCompany, cn);
            SetFieldValue(txtLicenceNum, cn);
            SetFieldValue(txtAppAlias, cn);
            SetFieldValue(cmbTimeZone, cn);
            SetFieldValue(txtSmtp, cn);
            SetFieldValue(txtTaskNotif, cn);
            SetFieldValue(txtBuildNotif, cn);
            SetFieldValue(txtSubsNotif, cn);
            SetFieldValue(txtTaskComment, cn);
            // cbAuthenticate is loaded before the mail credentials because setting it fires
            // EnableSmtpAutFields. An unchecked state clears the credential boxes, so loading them
            // first would lose them.
            SetFieldValue(cbAuthenticate, cn);
            // The credential rows are read only when authentication is stored as on. Otherwise the
            // eight boxes stay disabled and empty.
            if (cbAuthenticate.Checked)
            {
                SetFieldValue(txtSubsMailUser, cn);
                SetFieldValue(txtSubsMailPass, cn);
                SetFieldValue(txtBuildMailUser, cn);
                SetFieldValue(txtBuildMailPass, cn);
                SetFieldValue(txtTaskMailUser, cn);
                SetFieldValue(txtTaskMailPass, cn);
                SetFieldValue(txtTaskCommentUser, cn);
                SetFieldValue(txtTaskCommentPassword, cn);
            }
        }
        /// <summary>
        /// Loads one control from ctAppProperty. The Tag gives the PropertyName and, after a dot,
        /// the PropertyGroup. "Email_From.Build" reads the row with PropertyName 'Email_From' and
        /// PropertyGroup 'Build', while "SMTPServer" matches on the name alone.
        /// </summary>
        private void SetFieldValue(Control ctl, SqlConnection cn)
        {
            string tbName = Convert.ToString(ctl.Tag);
            // Only the first two parts of the Tag are used, so a Tag with two dots ignores
            // everything after the second one.
            string s = tbName.Split(".".ToCharArray())[0];
            string commandText = String.Format("select PropertyValue from ctAppproperty where PropertyName = '{0}'", s);
            if (tbName.IndexOf(".") != -1)
            {
                string s2 = tbName.Split(".".ToCharArray())[1];
                commandText = commandText + String.Format(" and PropertyGroup = '{0}'", s2);
            }
            // The command runs on the caller's open connection. SetFields owns the connection and
            // closes it.
            SqlCommand command = new SqlCommand();
            command.Connection = cn;
            command.CommandText = commandText;
            // With no matching row, ExecuteScalar returns null, which leaves text boxes empty and
            // check boxes unchecked.
            object o = command.ExecuteScalar();

            if (ctl is TextBox)
                ((TextBox)ctl).Text = Convert.ToString(o).Trim();
            else if (ctl is ComboBox)
            {
                // For the time-zone list, Items holds TimeZoneItem objects, so Contains with a
                // string never matches and the SelectedValue branch is taken. The license-count
                // list holds strings, so its items match directly.
                ComboBox cb = (ComboBox)ctl;
                // The license-count list holds plain strings and is matched by item. The
                // data-bound time-zone list is matched by its Value string.
                if (cb.Items.Contains(Convert.ToString(o).Trim()))
                    cb.SelectedItem = Convert.ToString(o).Trim();
                else
                    cb.SelectedValue = Convert.ToString(o).Trim();
            }
            else if (ctl is CheckBox)
                ((CheckBox)ctl).Checked = Convert.ToInt32(o) == 1;
            else if (ctl is GroupBox)
            {
                // With no row, Convert.ToInt32(null) is 0, which equals the Trial button's Tag
                // "0", so Trial gets checked. A DBNull value in the row throws instead and ends
                // the load.
                foreach (Control c in ctl.Controls)
                {
                    if (c is RadioButton)
                    {
                        RadioButton btn = (RadioButton)c;
                        // The stored value is the Tag of the radio button to check. If nothing
                        // matches, the current choice stays.
                        if (Convert.ToInt32(btn.Tag) == Convert.ToInt32(o))
                        {
                            // Checking a radio button clears the other buttons in the same group
                            // box. The break stops at the first match.
                            btn.Checked = true;
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tab Tags are 1 Database, 2 Application, 3 Email and 5 License. Confirmation (4) and
        /// unknown tags pass. _VALIDATE_ALL_DATA checks license, email, database and application in
        /// that order and stops at the first failure, so only one message box is shown.
        /// </summary>
        private bool DoValidate(object tabTag)
        {
            // Tab Tags are strings such as "5", which Convert.ToInt32 parses. The byte constant is
            // boxed and converted the same way, giving 10.
            switch (Convert.ToInt32(tabTag))
            {
                case 1:
                    return DoValidateDbTab();
                case 2:
                    return DoValidateAppTab();
                case 3:
                    return DoValidateEmailTab();
                case 5:
                    return DoValidateLicenseTab();
                case _VALIDATE_ALL_DATA:
                    return DoValidateLicenseTab() && DoValidateEmailTab() && DoValidateDbTab() && DoValidateAppTab();
                default:
                    return true;
            }

        }

        /// <summary>
        /// The name must start with a letter, followed by letters, digits or underscores. "pt_2"
        /// passes, while "_pt" and "2pt" fail. InstallDatabase's CREATE and DROP DATABASE
        /// statements use the name as typed after this check.
        /// </summary>
        private bool IsDbNameValid(string dbname)
        {
            try
            {
                // IsMatch throws ArgumentNullException for null, which the catch turns into false.
                return dbnameregexp.IsMatch(dbname);
            }
            catch (Exception)
            {
                return false;
            }
        }
        private bool DoValidateDbTab()
        {
            // The checks follow the order of the fields on the tab and stop at the first failure,
            // leaving focus and selection on that box.
            if (txtDbServer.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Must specify database server address", this.Text);
                txtDbServer.Focus();
                txtDbServer.SelectAll();
                return false;
            }
            if (txtDatabase.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Must specify database name", this.Text);
                txtDatabase.Focus();
                txtDatabase.SelectAll();
                return false;
            }
            // validate database name
            if (!IsDbNameValid(txtDatabase.Text.Trim()))
            {
                MessageBox.Show(this, "Must specify valid database name", this.Text);
                txtDatabase.Focus();
                txtDatabase.SelectAll();
                return false;
            }
            // The user name is required only for SQL Server authentication. The password may be
            // empty under either mode.
            if (txtUserId.Text.Trim().Length == 0 && rbSqlAuth.Checked)
            {
                MessageBox.Show(this, "Must specify database username", this.Text);
                txtUserId.Focus();
                txtUserId.SelectAll();
                return false;
            }

            return true;
        }

        private bool DoValidateAppTab()
        {
            if (txtAppAlias.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Must specify application alias", this.Text);
                txtAppAlias.Focus();
                txtAppAlias.SelectAll();
                return false;
            }
            // validate timezone
            if (cmbTimeZone.SelectedItem == null)
            {   
                MessageBox.Show(this, "Must specify time zone", this.Text);
                cmbTimeZone.Focus();
                cmbTimeZone.Select();
                return false;
            }
            return true;
        }

        internal bool IsValidEmail(string email)
        {
            try
            {
                // Upper-casing lets lower-case input pass the upper-case pattern. A null address
                // throws on ToUpper inside the try and gives false.
                return emailregexp.IsMatch(email.ToUpper());
            }
            catch (Exception)
            {
                return false;
            }
        }
        private bool DoValidateEmailTab()
        {
            // Each address gets an emptiness check first and then a format check, so the message
            // says which of the two failed.
            if (txtSmtp.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Must specify SMTP server address", this.Text);
                txtSmtp.Focus();
                txtSmtp.SelectAll();
                return false;
            }

            if (txtTaskNotif.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Must specify 'Task notification' email address", this.Text);
                txtTaskNotif.Focus();
                txtTaskNotif.SelectAll();
                return false;
            }
            if (!IsValidEmail(txtTaskNotif.Text.Trim()))
            {
                MessageBox.Show(this, "Must specify valid 'Task notification' email address", this.Text);
                txtTaskNotif.Focus();
                txtTaskNotif.SelectAll();
                return false;
            }
            if (txtSubsNotif.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Must specify 'Subscription notification' email address", this.Text);
                txtSubsNotif.Focus();
                txtSubsNotif.SelectAll();
                return false;
            }

            if (!IsValidEmail(txtSubsNotif.Text.Trim()))
            {
                MessageBox.Show(this, "Must specify valid 'Subscription notification' email address", this.Text);
                txtSubsNotif.Focus();
                txtSubsNotif.SelectAll();
                return false;
            }
            if (txtBuildNotif.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Must specify 'Build notification' email", this.Text);
                txtBuildNotif.Focus();
                txtBuildNotif.SelectAll();
                return false;
            }

            if (!IsValidEmail(txtBuildNotif.Text.Trim()))
            {
                MessageBox.Show(this, "Must specify valid 'Build notification' email", this.Text);
                txtBuildNotif.Focus();
                txtBuildNotif.SelectAll();
                return false;
            }

			if(txtTaskComment.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "Must specify 'Task comment' email", this.Text);
				txtTaskComment.Focus();
				txtTaskComment.SelectAll();
				return false;
			}

			if(!IsValidEmail(txtTaskComment.Text))
			{
				MessageBox.Show(this, "Must specify valid 'Task comment' email", this.Text);
				txtTaskComment.Focus();
				txtTaskComment.SelectAll();
				return false;
			}

            // With authentication on, only the four user names are required. The password boxes
            // may be left empty.
            if (cbAuthenticate.Checked)
            {
                if (txtTaskMailUser.Text.Trim().Length == 0)
                {
                    MessageBox.Show(this, "Must specify 'Task notification' email username and password", this.Text);
                    txtTaskMailUser.Focus();
                    txtTaskMailUser.SelectAll();
                    return false;
                }
                if (txtBuildMailUser.Text.Trim().Length == 0)
                {
                    MessageBox.Show(this, "Must specify 'Build notification' email username and password", this.Text);
                    txtBuildMailUser.Focus();
                    txtBuildMailUser.SelectAll();
                    return false;
                }
                if (txtSubsMailUser.Text.Trim().Length == 0)
                {
                    MessageBox.Show(this, "Must specify 'Subscription notification' email username and password", this.Text);
                    txtSubsMailUser.Focus();
                    txtSubsMailUser.SelectAll();
                    return false;
                }

                if (txtTaskCommentUser.Text.Trim().Length == 0)
                {
                    MessageBox.Show(this, "Must specify 'Task comment' email username and password", this.Text);
                    txtTaskCommentUser.Focus();
                    txtTaskCommentUser.SelectAll();
                    return false;
                }

            }

            return true;
        }
        /// <summary>
        /// Mail tests connect with a SQL login, so a user name and password are required here even
        /// when Windows authentication is selected.
        /// </summary>
        private bool checkDbSettings()
        {
            return (txtDbServer.Text.Trim().Length > 0 && txtUserId.Text.Trim().Length > 0 && txtPassword.Text.Trim().Length > 0 && txtDatabase.Text.Trim().Length > 0);
        }
        private string PrepareSendEmailCommand()
        {
            // The batch expects @SMTPServer, @UserName, @Password, @To, @From, @Subject and @Body,
            // which SendEmail supplies. Each EXEC overwrites @hr and sp_OADestroy does not assign
            // it, so the final test sees only the result of Send. Its raiserror at severity 16
            // reaches SendEmail as a SqlException.
            string commandText = " Declare @iMsg int " +
                                "Declare @hr int " +
                                "Declare @source varchar(255) " +
                                "Declare @description varchar(500) " +
                                "Declare @output varchar(1000)   " +
                                "EXEC @hr = sp_OACreate 'CDO.Message', @iMsg OUT  " +
                                "EXEC @hr = sp_OASetProperty @iMsg, 'Configuration.fields(\"http://schemas.microsoft.com/cdo/configuration/sendusing\").Value','2'  " +
                                "EXEC @hr = sp_OASetProperty @iMsg, 'Configuration.fields(\"http://schemas.microsoft.com/cdo/configuration/smtpserver\").Value', @SMTPServer  " +
                                "if (not (@UserName is null)) " +
                                "begin  " +
                                "EXEC @hr = sp_OASetProperty @iMsg, 'Configuration.fields(\"http://schemas.microsoft.com/cdo/configuration/smtpauthenticate\").Value', '1'  " +
                                "EXEC @hr = sp_OASetProperty @iMsg, 'Configuration.fields(\"http://schemas.microsoft.com/cdo/configuration/sendusername\").Value', @UserName  " +
                                "EXEC @hr = sp_OASetProperty @iMsg, 'Configuration.fields(\"http://schemas.microsoft.com/cdo/configuration/sendpassword\").Value', @Password  " +
                                "end  " +
                                "EXEC @hr = sp_OAMethod @iMsg, 'Configuration.Fields.Update', null  " +
                                "EXEC @hr = sp_OASetProperty @iMsg, 'To', @To  " +
                                "EXEC @hr = sp_OASetProperty @iMsg, 'From', @From  " +
                                "EXEC @hr = sp_OASetProperty @iMsg, 'Subject', @Subject  " +
                                "EXEC @hr = sp_OASetProperty @iMsg, 'TextBody', @Body  " +
                                "EXEC @hr = sp_OAMethod @iMsg, 'Send', NULL  " +
                                "EXEC sp_OADestroy @iMsg " +
                                "if (@hr <> 0) begin raiserror('The email could not be sent.', 16, 1) end ";
            return commandText;
        }
        /// <summary>
        /// Sends one test mail from each notification address to the given recipient, each with its
        /// own credentials when authentication is on. The DoEvents after each send lets the label
        /// repaint between the slow, blocking calls.
        /// </summary>
        internal void CheckAllEmailAddresses(string to)
        {
            // SendEmail catches its own errors, so the cursor reset at the end is reached after
            // all four sends.
            this.Cursor = Cursors.WaitCursor;
            lblEmailInfo.Text = "";

            string user;
            string pass;

            // Each block picks the credentials that belong to the address being tested. With
            // authentication off, all four sends pass null for both user name and password.
            if (cbAuthenticate.Checked)
            {
                user = txtBuildMailUser.Text.Trim();
                pass = txtBuildMailPass.Text.Trim();
            }
            else
            {
                user = null;
                pass = null;
            }

            // All four mails go to the same recipient through the same SMTP server. A failed send
            // also shows SendEmail's own message box before its line is added to the label.
            if (SendEmail(txtBuildNotif.Text.Trim(), txtSmtp.Text.Trim(), to, user, pass, "Build notification"))
            {
                lblEmailInfo.Text += "Build notification passed!\n";
            }
            else
                lblEmailInfo.Text += "Build notification failed!\n";

            Application.DoEvents();

            if (cbAuthenticate.Checked)
            {
                user = txtSubsMailUser.Text.Trim();
                pass = txtSubsMailPass.Text.Trim();
            }
            else
            {
                user = null;
                pass = null;
            }

            if (SendEmail(txtSubsNotif.Text.Trim(), txtSmtp.Text.Trim(), to, user, pass, "Subscription notification"))
            {
                lblEmailInfo.Text += "Subscription notification passed!\n";
            }
            else
                lblEmailInfo.Text += "Subscription notification failed!\n";

            Application.DoEvents();

            if (cbAuthenticate.Checked)
            {
                user = txtTaskCommentUser.Text.Trim();
                pass = txtTaskCommentPassword.Text.Trim();
            }
            else
            {
                user = null;
                pass = null;
            }

            if (SendEmail(txtTaskComment.Text.Trim(), txtSmtp.Text.Trim(), to, user, pass, "Task comment"))
            {
                lblEmailInfo.Text += "Task comment passed!\n";
            }
            else
                lblEmailInfo.Text += "Task comment failed!\n";

            Application.DoEvents();

            if (cbAuthenticate.Checked)
            {
                user = txtTaskMailUser.Text.Trim();
                pass = txtTaskMailPass.Text.Trim();
            }
            else
            {
                user = null;
                pass = null; 
            }


            if (SendEmail(txtTaskNotif.Text.Trim(), txtSmtp.Text.Trim(), to, user, pass, "Task assignment"))
            {
                lblEmailInfo.Text += "Task assignment passed!\n";
            }
            else
                lblEmailInfo.Text += "Task assignment failed!\n";

            Application.DoEvents();
            this.Cursor = Cursors.Default;
        }
        /// <summary>
        /// Sends one test mail through SQL Server rather than from this machine. The batch from
        /// PrepareSendEmailCommand creates a CDO.Message with sp_OACreate, so the server must allow
        /// OLE Automation procedures. It connects with the SQL login from the database tab to a
        /// database named pubs. Any failure, including a missing pubs, shows the error and returns
        /// false.
        /// </summary>
        private bool SendEmail(string addrfrom, string smtpserver, string to, string username, string pass, string emailaccount)
        {

            // The database name from the tab is not used here. Server, user and password are
            // copied as typed into the connection string.
            string conString = "data source=" + txtDbServer.Text.Trim() + ";uid=" + txtUserId.Text.Trim() + ";pwd=" + txtPassword.Text.Trim() + ";database=pubs;";
            SqlConnection cn = null;
            SqlCommand command = new SqlCommand();
            try
            {
                cn = new SqlConnection(conString);
                command.Connection = cn;
                // Open is inside the try, so an unreachable server or a rejected login ends in the
                // message box and false.
                cn.Open();
                command.CommandText = PrepareSendEmailCommand();

                // A null user name becomes SQL NULL, which makes the batch skip the SMTP
                // authentication settings.
                if (username != null)
                    command.Parameters.Add("@UserName", username);
                else
                    command.Parameters.Add("@UserName", System.DBNull.Value);
                if (pass != null)
                    command.Parameters.Add("@Password", pass);
                else
                    command.Parameters.Add("@Password", System.DBNull.Value);

                command.Parameters.Add("@From", addrfrom);
                command.Parameters.Add("@To", to);
                command.Parameters.Add("@Subject","Testing email account " +  emailaccount + "!");
                command.Parameters.Add("@Body" ,"Project Tracking.NET email account check for " + emailaccount + "!");
                command.Parameters.Add("@SmtpServer", smtpserver);

                // An error raised by the batch surfaces here as a SqlException and goes to the
                // catch below.
                command.ExecuteNonQuery();
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message);
                return false;
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }

            return true;
        }
        private bool DoValidateLicenseTab()
        {
            if (rbTrial.Checked)
                return true;

            // SelectedItem stays null until a count is chosen, because the designer leaves the
            // list without a selection.
            if (cmbNumberOfLicenses.SelectedItem == null)
            {
                MessageBox.Show(this, "Must specify number of licenses", this.Text);
                cmbNumberOfLicenses.Focus();
                cmbNumberOfLicenses.Select();
                return false;
            }
            if (txtFirstName.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Must specify first name for licensing", this.Text);
                txtFirstName.Focus();
                txtFirstName.SelectAll();
                return false;
            }
            if (txtLastName.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Must specify last name for licensing", this.Text);
                txtLastName.Focus();
                txtLastName.SelectAll();
                return false;
            }
            if (txtCompany.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Must specify company name for licensing", this.Text);
                txtCompany.Focus();
                txtCompany.SelectAll();
                return false;
            }
            if (txtLicenceNum.Text.Trim().Length == 0)
            {
                MessageBox.Show(this, "Must specify license number", this.Text);
                txtLicenceNum.Focus();
                txtLicenceNum.SelectAll();
                return false;
            }

            // The names are passed untrimmed. CheckLicense upper-cases them but keeps spaces, so a
            // space typed before a name shifts every character of that field and the signature no
            // longer matches.
            if (!CheckLicense(rbPerServer.Checked, Convert.ToInt32(cmbNumberOfLicenses.SelectedItem), 
                txtFirstName.Text, txtLastName.Text, txtCompany.Text, txtLicenceNum.Text))
            {
                // The message cannot point to one field, because a single signature covers the
                // type, the count and all three names together.
                MessageBox.Show(this, "License key is invalid", this.Text);
                return false;
            }
             

            return true;
        }

        /// <summary>
        /// Checks the license key as an RSA signature over a fixed 69-character record (96 - 27)
        /// built from the form fields. Any exception, such as a key that is not valid Base64,
        /// returns false instead of raising an error.
        /// </summary>
        private bool CheckLicense(bool PerServer, int NumberOfLicenses, string FirstName, string LastName, string Company, String LicenseKey)
        {
            try
            {
                // Build the data to verify.
                char[] Key = new char[96 - 27];

                // The count becomes four characters: the low byte, then the high byte, each in
                // upper-case hex and right-aligned in two places. 25 gives "19 0", 500 (0x1F4)
                // gives "F4 1" and 1000 (0x3E8) gives "E8 3".
                string NumberLicenses = string.Format("{0,2:X}{1,2:X}", (NumberOfLicenses) & 255, (NumberOfLicenses >> 8) & 255);
            
                // Names are uppercased before the record is built, so the key does not depend on
                // the case typed in the form.
                FirstName = FirstName.ToUpper();
                LastName = LastName.ToUpper();
                Company = Company.ToUpper();

                int i = 0;
                // Position 0 holds '1' for per-server licenses and '0' for every other type,
                // per-seat included.
                Key[i++] = (PerServer ? '1' : '0');

                // Positions 1 to 4 take the four count characters. For 1 the format gives " 1 0",
                // so these positions hold ' ', '1', ' ' and '0'.
                i = 0;
                while (i < 4)
                {
                    Key[1 + i] = (i < NumberLicenses.Length) ? NumberLicenses[i] : ' ';
                    i++;
                }

                // Positions 5-20 hold the first name, 21-36 the last name and 37-68 the company.
                // Each is cut to its width or padded with spaces. The text boxes' MaxLength values
                // of 16, 16 and 32 match these widths.
                i = 0;
                while (i < 16)
                {
                    Key[5 + i] = (i < FirstName.Length) ? FirstName[i] : ' ';
                    i++;
                }
                i = 0;
                while (i < 16)
                {
                    Key[21 + i] = (i < LastName.Length) ? LastName[i] : ' ';
                    i++;
                }
                i = 0;
                while (i < 32)
                {
                    Key[37 + i] = (i < Company.Length) ? Company[i] : ' ';
                    i++;
                }

                // The public key is RSA key XML split across several strings, which are joined
                // before loading.
                String[] RSAPublicKey = {
                        "<RSAKeyValue><Modulus>",
                        "s043XRZP9O8QL0p89sq0hrWl+FDuaRoTR79ZqhIycnVnvTQacNPCktejX4EQ0WOu",
                        "RolyOpbHcAY6jgzTbOiOFAnfR5lCzZAuLM7IUQsPc/DdofvBvBk49gmu0mFEkwO3",
                        "z2O6UDYvtr+MnFUKompqP9W40jC94r0EAvl/9i4Fjf8=",
                        "</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>"};

                // Only the public modulus and exponent are loaded, so this object can verify
                // signatures but cannot create them.
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
                string keystring = "";
                foreach (String key in RSAPublicKey)
                    keystring += key;
                // FromXmlString throws on malformed key XML, which the outer catch turns into
                // false.
                RSA.FromXmlString(keystring);

                // Encoding.ASCII turns any non-ASCII character in a name into '?', so such names
                // are checked in that form. The key text is the Base64 of the signature, and MD5
                // is the hash.
                return RSA.VerifyData(
                    Encoding.ASCII.GetBytes(Key),
                    new MD5CryptoServiceProvider(),
                    Convert.FromBase64String(LicenseKey));
            }
            catch (Exception)
            {
            	return false;
            }

        }
        /// <summary>
        /// Disabling also clears the credentials, so UpdateDatabaseFields stores empty strings for
        /// them.
        /// </summary>
        private void EnableSmtpAutFields(bool enable)
        {
            // The labels and boxes form four user-name and password pairs, one pair for each
            // notification address.
            label01.Enabled = enable;
            label02.Enabled = enable;
            label03.Enabled = enable;
            label04.Enabled = enable;
            label05.Enabled = enable;
            label06.Enabled = enable;
            label34.Enabled = enable;
            label36.Enabled = enable;

            txtTaskMailUser.Enabled = enable;
            txtTaskMailPass.Enabled = enable;
            txtBuildMailUser.Enabled = enable;
            txtBuildMailPass.Enabled = enable;
            txtSubsMailUser.Enabled = enable;
            txtSubsMailPass.Enabled = enable;
            txtTaskCommentUser.Enabled = enable;
            txtTaskCommentPassword.Enabled = enable;

            if (!enable)
            {
                txtSubsMailUser.Text = "";
                txtSubsMailPass.Text = "";
                txtBuildMailUser.Text = "";
                txtBuildMailPass.Text = "";
                txtTaskMailUser.Text = "";
                txtTaskMailPass.Text = "";
                txtTaskCommentPassword.Text = "";
                txtTaskCommentUser.Text = "";
            }
        }
		private void SetStatusText()
		{
			// The summary on the Confirmation tab is rebuilt from the current control values each
			// time that tab is selected.
			txtStatus.Clear();
			txtStatus.AppendText("License Type: ");
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
			string s = null;
			// The license type is shown by the checked button's text, not by its Tag.
			foreach (Control c in grpLicenseType.Controls)
			{
				if (c is RadioButton)
				{
					RadioButton rb = (RadioButton)c;
					if (rb.Checked)
					{
						s = rb.Text;
						break;
					}
				}
			}
			txtStatus.AppendText(RemoveAmpersend(s) + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(label14.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            // SelectedItem is a string, or null when no count is chosen, and null appends as empty
            // text.
            txtStatus.AppendText(cmbNumberOfLicenses.SelectedItem + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(label15.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(txtFirstName.Text + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(label16.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(txtLastName.Text + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(label17.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(txtCompany.Text + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(grp3.Text) + ":");
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            // The key itself is not shown.
            txtStatus.AppendText("..." + System.Environment.NewLine);
			txtStatus.AppendText(RemoveAmpersend(label2.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(txtDatabase.Text + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(label3.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(txtUserId.Text + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(label4.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            // The password line shows only its label.
            txtStatus.AppendText(System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(label5.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(txtAppAlias.Text + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(label6.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(cmbTimeZone.SelectedItem + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(lblExpireTime.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(txtExpireTime.Text + " min." + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(cbSchedulerAutoStart.Text) + ":");
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            // A bool appends as "True" or "False".
            txtStatus.AppendText(cbSchedulerAutoStart.Checked + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(label9.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(txtSmtp.Text + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(cbAuthenticate.Text) + ":");
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(cbAuthenticate.Checked + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(label10.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(txtTaskNotif.Text + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(label11.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(txtBuildNotif.Text + System.Environment.NewLine);
            txtStatus.AppendText(RemoveAmpersend(label12.Text));
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.AppendText(txtSubsNotif.Text + System.Environment.NewLine);
			txtStatus.ScrollToCaret();				
		}
		private void AppendStatusText(string s)
		{
			// Defaults to ending the message with a line break.
			AppendStatusText(s, true);
		}
		/// <summary>
		/// Each message starts on a new line. DoEvents repaints the box during the long, blocking
		/// install.
		/// </summary>
		private void AppendStatusText(string s, bool newLine)
		{
			// The alignment is reset to left because the success and error markers leave the
			// insertion point centered.
			txtStatus.SelectionAlignment = HorizontalAlignment.Left;
            txtStatus.AppendText(System.Environment.NewLine);
			txtStatus.AppendText(s);
			if (newLine)
				txtStatus.AppendText(System.Environment.NewLine);
			txtStatus.ScrollToCaret();
			txtStatus.Select();
			Application.DoEvents();				
		}

        private void AppendStatusError()
        {
            // Red bold formatting is set at the caret, so it applies to the "[Failed]" marker
            // inserted next.
            txtStatus.SelectionColor = Color.Red;
            txtStatus.SelectionFont = new System.Drawing.Font("Verdana",8,FontStyle.Bold);
            txtStatus.SelectionAlignment = HorizontalAlignment.Center;
            // SelectedText inserts at the caret, which AppendText left at the end.
            txtStatus.SelectedText = "[Failed]" + System.Environment.NewLine;
            txtStatus.ScrollToCaret();
        }

        private void AppendStatusSuccess()
		{
			// Adds a centered dot on its own line after a step message to mark the step as done.
			txtStatus.SelectionAlignment = HorizontalAlignment.Center;
			txtStatus.SelectedText = "." + System.Environment.NewLine;
            txtStatus.ScrollToCaret();

		}
        private void AppendStatusSPExecute()
        {
            // Adds one dot per executed script batch on the same line, so a long script shows as a
            // growing row of dots.
            txtStatus.SelectionAlignment = HorizontalAlignment.Left;
            txtStatus.SelectedText = ".";
            txtStatus.ScrollToCaret();
        }
        /// <summary>
        /// Ends the process with 0 on success, 1 on success when the application was launched, and
        /// -1 otherwise, including Cancel before a successful install. Environment.Exit ends the
        /// process without the normal form close.
        /// </summary>
        private void CloseApp()
        {
            int iExitCode;

            if (_installSuccesfull)
            {
                iExitCode = EXIT_CODE_SUCCESS;
                // run PT app
                if (chkRunApp.Checked)
                {
                    System.Diagnostics.ProcessStartInfo pi = new System.Diagnostics.ProcessStartInfo();
                    pi.FileName = "rundll32";
                    // open the application URL in the default browser
                    pi.Arguments = "url.dll,FileProtocolHandler " + txtAppAlias.Text;
                    // Process.Start does not wait for the launched program, so the exit below
                    // follows right after the launch.
                    System.Diagnostics.Process.Start(pi);
                    iExitCode = EXIT_CODE_RUNAPP;    
                }
            }
            else
            {
                iExitCode = EXIT_CODE_FAILURE;
            }

            Environment.Exit(iExitCode);
        }

        /// <summary>
        /// Public, unlike the other helpers, so code outside this form can write to the e-mail
        /// result label.
        /// </summary>
        public void SetEmailLabelText(String text)
        {
            lblEmailInfo.Text = text;
        }
        #endregion

        #region DatabaseFunctions
        /// <summary>
        /// Decides whether to create the database, run the embedded script, or only update
        /// properties, and then writes Web.config. In configuration mode a missing database offers
        /// OK to create it and run the script, or Cancel to stop. An existing one offers Yes to
        /// rerun the script, No to only update properties, or Cancel to stop. Installation mode
        /// (_createDatabase) never asks: it creates a missing database and always runs the script.
        /// </summary>
        private bool InstallDatabase()
        {
            SqlConnection cn = null;
            SqlTransaction t = null;

            bool dbCreated = false;
            bool createDatabase = false;

            try
            {
                // uid and pwd are always written, even under Windows authentication.
                // rbWinAuth_CheckedChanged has emptied them, so server A, database pt and Windows
                // give "server=A;database=pt;uid=;pwd=;integrated security=SSPI;".
                _configuredCnString = "server=" + txtDbServer.Text.Trim() + ";database=" + txtDatabase.Text.Trim() + ";uid=" + txtUserId.Text.Trim() + ";pwd=" + txtPassword.Text.Trim() + ";" + (rbWinAuth.Checked ? "integrated security=SSPI;" : "");
                // Swapping the database part to master, for example "database=pt" to
                // "database=master", gives a connection that works before pt exists.
                string cnString = _configuredCnString.Replace("database=" + txtDatabase.Text, "database=master");
                // The first connection goes to master, because the target database may not exist
                // yet.
                cn = new SqlConnection(cnString);
                cn.Open();

                if (! _createDatabase)
                {
                    if (!IsDatabaseExist(cn))
                    {
                        DialogResult d = MessageBox.Show("Database " + txtDatabase.Text.Trim() + " does not exist! Do you want to create new empty ProjectTracking.NET database?", this.Text, MessageBoxButtons.OKCancel);
                        if (d == DialogResult.OK)
                        {
                            // dbCreated marks that this run creates the database. The cleanup in
                            // the catch drops a database only when this is set.
                            dbCreated = true;
                            createDatabase = true;
                        }
                        else if (d == DialogResult.Cancel)
                        {
                            return false;   // nothing to do if database does not exist and user did not create it
                        }
                    }
                    else
                    {
                        dbCreated = false;
                        string _msgD = "Database " + txtDatabase.Text.Trim() +
                            " already exist! Do you want to repair it?\n- 'Yes' if you want to refresh database script and set default roles and rights values.\n- 'No' if you just want to update database properties with new values.\n- 'Cancel' to quit'";

                        DialogResult d = MessageBox.Show(_msgD, this.Text, MessageBoxButtons.YesNoCancel);
                        if (d == DialogResult.Yes)
                        {
                            createDatabase = true;
                        }
                        else if (d == DialogResult.No)
                        {
                            createDatabase = false;
                        }
                        else if (d == DialogResult.Cancel)
                        {
                            return false;
                        }

                    }
                }
                else
                {
                    // clean install. If database does not exist create it, else use it.
                    if (!IsDatabaseExist(cn))
                        dbCreated = true;
                    else
                        dbCreated = false;

                    createDatabase = true;
                }

                // CREATE DATABASE runs before the transaction starts, since SQL Server does not
                // allow it inside a user transaction.
                if (dbCreated)
                    CreateDatabase(cn);

                // The check is repeated so that a creation that did not happen ends the run with
                // false.
                if (IsDatabaseExist(cn))
                {
                    // IsDatabaseExist left the connection on master, so it is moved to the target
                    // database before the transaction starts.
                    cn.ChangeDatabase(txtDatabase.Text);
                    // The script and the property updates share one transaction. Web.config is
                    // written only after the commit, so a failure in either leaves the file with
                    // its old settings.
                    t = cn.BeginTransaction();

                    if (createDatabase)
                    {
                        CreateDatabaseTables(cn, t, "dbResources.database.sql");
                        AppendStatusText("Database successfully created");
                    }
                    // Properties are written on every path that gets this far, including the No
                    // answer that skips the script.
                    UpdateDatabaseFields(cn, t);
                    t.Commit();
                    // A committed transaction can't be rolled back: a failure writing Web.config
                    // gets the cleanup of a run without one.
                    t = null;
                    UpdateAppConfig();
                    AppendStatusText("Installation successful");
                    _installSuccesfull = true;
                    return true;
                }
                else
                    return false;
            }
            catch (Exception x)
            {
                MessageBox.Show(this, x.Message, this.Text);
                // Without a transaction, the only cleanup is dropping a database this run created,
                // if its creation got that far. An existing database is never dropped here.
                if (t == null)
                {
                    AppendStatusText("Dropping database");
                    // IsDatabaseExist reopens the connection if needed and answers false on any
                    // error, so the drop runs only when the database is found.
                    if (dbCreated && IsDatabaseExist(cn))
                        DropDatabase(cn);
                }
                else
                {
                    AppendStatusText("Database rolling back");
                    // Rollback undoes the script and the property updates together. A database
                    // created earlier in this run is not dropped on this path.
                    t.Rollback();
                }
                return false;
            }
            finally
            {
                if (cn != null && cn.State == ConnectionState.Open)
                    cn.Close();
            }
        }
        /// <summary>
        /// Drops mnemonic ampersands and adds a trailing space, so "&amp;First Name:" gives "First
        /// Name: ".
        /// </summary>
        private string RemoveAmpersend(string s)
        {
            return s.Replace("&","").Trim() + " ";
        }
        /// <summary>
        /// Rewrites Web.config in place. Each known key is changed by replacing "key=old" with
        /// "key=new" in the string, so parts keep their order and unknown parts stay as they are.
        /// </summary>
        private bool UpdateAppConfig()
        {
            AppendStatusText("Updating configuration file");
            try
            {
                // Path.Combine gives the same file that SetAppConfigFields read at start.
                string path = Path.Combine(System.Windows.Forms.Application.StartupPath, "Web.config");
                XmlDocument doc = new XmlDocument();
                doc.Load(path);
                foreach (XmlNode n in doc["configuration"]["appSettings"])
                {
                    // is this xml node ?
                    if (n.Name == "add")
                    {
                        if (n.Attributes.GetNamedItem("key").Value == "ConnectionString")
                        {
                            XmlAttribute a = (XmlAttribute)n.Attributes.GetNamedItem("value");
                            string s = a.Value;
                            string[] items = s.Split(";".ToCharArray());
                            bool found = false;
                            foreach (string cnItem in items)
                            {
                                if (cnItem.Trim().Length > 0)
                                {
                                    string key = cnItem.Split("=".ToCharArray())[0];
                                    string val = cnItem.Split("=".ToCharArray())[1];

                                    switch (key)
                                    {
                                        case "server":
                                            // Replace changes every occurrence of the old text.
                                            // With server A replaced by B, "server=A;database=pt"
                                            // becomes "server=B;database=pt". When the old value
                                            // is empty, "pwd=" itself is the search text, so
                                            // "pwd=;" becomes "pwd=x;".
                                            s = s.Replace("server=" + val, "server=" + txtDbServer.Text);
                                            break;

                                        case "database":
                                            s = s.Replace("database=" + val, "database=" + txtDatabase.Text);
                                            break;

                                        case "uid":
                                            s = s.Replace("uid=" + val, "uid=" + txtUserId.Text);
                                            break;
                                        case "pwd":
                                            s = s.Replace("pwd=" + val, "pwd=" + txtPassword.Text);
                                            break;

                                        case "integrated security":
                                            found = true;
                                            // Windows authentication writes "SSPI" and SQL Server
                                            // authentication writes "no".
                                            s = s.Replace("integrated security=" + val, "integrated security=" + (rbSqlAuth.Checked ? "no" : "SSPI"));
                                            break;

                                    }

                                }
                            }
                            // For example, "server=A;database=pt;uid=sa;pwd=x;" with Windows
                            // authentication and server B becomes
                            // "server=B;database=pt;uid=;pwd=;integrated security=SSPI". The user
                            // and password are empty because rbWinAuth has already cleared those
                            // boxes.
                            if (!found && rbWinAuth.Checked)
                            {
                                if (s[s.Length - 1] != ';') s += ";";
                                s += "integrated security=SSPI";
                            }
                            // Keeps the in-memory string in step with the file.
                            _configuredCnString = s;
                            n.Attributes.GetNamedItem("value").Value = s;
                        }
                        else if (n.Attributes.GetNamedItem("key").Value == "AutostartScheduler")
                        {
                            // Writes lower-case "true" or "false", the only spellings
                            // SetAppConfigFields reads back as checked and unchecked.
                            n.Attributes.GetNamedItem("value").Value = cbSchedulerAutoStart.Checked ? "true" : "false";

                        }
                        else if (n.Attributes.GetNamedItem("key").Value == "ExpiryTime")
                        {
                            // The text is written as shown. txtExpiryTime_TextChanged replaces
                            // non-integers with 15, so the box holds an integer here.
                            n.Attributes.GetNamedItem("value").Value = txtExpireTime.Text;
                        }

                    }


                }
                // The file is saved only after every node is updated, so an exception while
                // walking the nodes leaves it unchanged on disk.
                doc.Save(path);
                AppendStatusSuccess();
                return true;
            }
            catch (Exception x)
            {
                AppendStatusError();
                AppendStatusText(x.Message);
                    
                // Rethrown so that InstallDatabase's catch shows the message and runs its cleanup.
                throw x;
            }

        }
        /// <summary>
        /// Leaves the connection switched to master. Any error counts as "does not exist".
        /// </summary>
        private bool IsDatabaseExist(SqlConnection cn)
        {
            try
            {
                string sqlSelectDb = "SELECT name FROM master.dbo.sysdatabases WHERE name = @name";
                if (cn.State != ConnectionState.Open)
                    cn.Open();
                cn.ChangeDatabase("master");

                SqlCommand selectDb = new SqlCommand(sqlSelectDb, cn);
                selectDb.Parameters.Add("@name", SqlDbType.NVarChar).Value = txtDatabase.Text;
                object o = selectDb.ExecuteScalar();

                // ExecuteScalar returns null when no row matches, which gives false.
                if (o != null)
                    return true;
                else
                    return false;
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Reports the failure in the status box before rethrowing, so InstallDatabase's catch
        /// still runs its cleanup.
        /// </summary>
        private bool CreateDatabase(SqlConnection cn)
        {
            AppendStatusText("Creating database " + txtDatabase.Text);
            try
            {
                // The name goes into the statement unquoted, so it has to be a plain identifier.
                // DoValidateDbTab checks this before Finish continues.
                string sqlCreateDb = String.Format("create database {0}", txtDatabase.Text);
                if (cn.State != ConnectionState.Open)
                    cn.Open();
                // CREATE DATABASE runs from master, and the connection stays there for the
                // existence check that follows in InstallDatabase.
                cn.ChangeDatabase("master");
                SqlCommand createDb = new SqlCommand(sqlCreateDb, cn);
                createDb.ExecuteNonQuery();
                AppendStatusSuccess();
                return true;
            }
            catch (SqlException x)
            {
                // Only SqlException is caught and reported here. Other exceptions pass to the
                // caller without a status line.
                AppendStatusError();
                AppendStatusText(x.Message);
                
                throw x;
            }

        }
        /// <summary>
        /// Called only from InstallDatabase's cleanup for a database this run created. It reports
        /// and rethrows SqlException the same way CreateDatabase does.
        /// </summary>
        private bool DropDatabase(SqlConnection cn)
        {
            AppendStatusText("Dropping database " + txtDatabase.Text);
            try
            {
                string sqlDropDb = String.Format("drop database {0}", txtDatabase.Text);
                if (cn.State != ConnectionState.Open)
                    cn.Open();
                cn.ChangeDatabase("master");
                SqlCommand dropDb = new SqlCommand(sqlDropDb, cn);
                dropDb.ExecuteNonQuery();
                AppendStatusSuccess();
                return true;
            }
            catch (SqlException x)
            {
                AppendStatusError();
                AppendStatusText(x.Message);
                
                throw x;
            }
        }

        private bool CreateDatabaseTables(SqlConnection cn, SqlTransaction t, string sqlFileName)
        {
            AppendStatusText("Initializing database");
            prgBar.Visible = true;
            // This is declared outside the try so the catch can report which statement failed.
            string commandText = "";
            try
            {
                if (cn.State != ConnectionState.Open)
                    cn.Open();
                Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();

                // create tables
                Stream s = asm.GetManifestResourceStream("BraroRia.ProjectTracking.ProjectTrackingConfig." + sqlFileName);
                // The resource name is the namespace plus the file name. If either is renamed,
                // GetManifestResourceStream returns null and the StreamReader constructor throws.
                StreamReader sr = new StreamReader(s);
                // The reader decodes the resource as UTF-8 unless a byte-order mark says
                // otherwise.
                string res = sr.ReadToEnd();

                // sql uses keyword GO to separate sql statements, in a sql script
                // must split script into a sql statements, and execute one by one
                // GO is not recognized by SQL server, it is by SQL Query Analyzer
                res = Regex.Replace(res, @"((\r\n)|( )|(\t))(GO)((\r\n)|( )|(\t))", "|");
                // Only an upper-case GO with a CR LF, space or tab on each side counts as a
                // separator, and that whitespace is consumed. A GO at the very start or end with
                // nothing around it, or one followed by a bare LF, stays in the batch. Any '|'
                // already in the script also splits a batch, as does " GO " inside a statement.
                string[] batches = res.Split("|".ToCharArray());

                // There is one progress step per piece, empty pieces included, so the bar reaches
                // Maximum exactly when the loop ends.
                prgBar.Maximum = batches.Length;
                int i = 0;
                foreach (String sqlcmd in batches)
                {
                    // encode procedure and function source code
                    commandText = EncodeProceduresInRelease(sqlcmd);
                    if (commandText.Trim().Length > 0)
                    {
                        SqlCommand command = new SqlCommand(commandText, cn);
                        command.CommandType = CommandType.Text;

                        // SqlClient refuses to run a command on a connection with a pending local
                        // transaction unless the command is given that transaction. Passing it
                        // also means a failing script rolls back together with the property
                        // updates.
                        command.Transaction = t;
                        command.ExecuteNonQuery();
                        AppendStatusSPExecute();
                    }
                    i++;
                    prgBar.Value = i;
                }

                return true;
            }
            catch (Exception x)
            {
                AppendStatusError();
                // Reports which object the failing batch was creating or changing, before the
                // error text itself.
                AppendStatusText(GetScriptOperation(commandText));
                AppendStatusText(x.Message);
                // Rethrown so that InstallDatabase rolls back the transaction.
                throw x;
            }
        }
        private bool UpdateDatabaseFields(SqlConnection cn, SqlTransaction t)
        {
            AppendStatusText("Updating database fields");
            try
            {
                // Unlike SetDatabaseFields, the order here carries no dependency. All writes share
                // the connection and transaction t, so they commit or roll back as one.
                SetDbValue(grpLicenseType, cn, t);
                SetDbValue(cmbNumberOfLicenses, cn, t);
                SetDbValue(txtFirstName, cn, t);
                SetDbValue(txtLastName, cn, t);
                SetDbValue(txtCompany, cn, t);
                SetDbValue(txtLicenceNum, cn, t);
                SetDbValue(txtAppAlias, cn, t);
                SetDbValue(cmbTimeZone, cn, t);
                SetDbValue(txtSmtp, cn, t);
                SetDbValue(cbAuthenticate, cn, t);
                SetDbValue(txtTaskNotif, cn, t);
                SetDbValue(txtBuildNotif, cn, t);
                SetDbValue(txtSubsNotif, cn, t);
                SetDbValue(txtTaskComment, cn, t);
                SetDbValue(txtSubsMailUser, cn, t);
                SetDbValue(txtSubsMailPass, cn, t);
                SetDbValue(txtBuildMailUser, cn, t);
                SetDbValue(txtBuildMailPass, cn, t);
                SetDbValue(txtTaskMailUser, cn, t);
                SetDbValue(txtTaskMailPass, cn, t);
                SetDbValue(txtTaskCommentUser, cn, t);
                SetDbValue(txtTaskCommentPassword, cn, t);

                AppendStatusSuccess();
                return true;
            }
            catch (Exception x)
            {
                AppendStatusError();
                AppendStatusText(x.Message);
                // Rethrown after the failure marker, so the caller's catch decides between
                // rollback and drop.
                throw x;
            }
        }
        /// <summary>
        /// Mirrors SetFieldValue: it writes the control's value to the ctAppProperty row named by
        /// the Tag. This is an update only, so a missing row changes nothing and raises no error.
        /// </summary>
        private bool SetDbValue(Control ctl, SqlConnection cn, SqlTransaction t)
        {
            string value = null;
            // Text is taken untrimmed, while SetFieldValue trims on read.
            if (ctl is TextBox)
                value = ((TextBox)ctl).Text;
            else if (ctl is ComboBox)
            {
                // If nothing is selected, SelectedItem or SelectedValue is null and ToString
                // throws. UpdateDatabaseFields then reports the error.
                ComboBox cb = (ComboBox)ctl;
                // ValueMember is empty for the license-count list, so its item text is stored. The
                // time zone stores its Value string.
                value = (cb.ValueMember == "") ? cb.SelectedItem.ToString() : cb.SelectedValue.ToString();
            }
            else if (ctl is CheckBox)
                value = ((CheckBox)ctl).Checked ? "1" : "0";
            else if (ctl is GroupBox)
            {
                // The loop has no break, so the value is the Tag of the last checked button. A
                // group box lets only one button be checked.
                foreach (Control c in ctl.Controls)
                {
                    if (c is RadioButton)
                    {
                        RadioButton btn = (RadioButton)c;
                        // If no button is checked, value stays null, and null is stored as "".
                        if (btn.Checked)
                        {
                            value = btn.Tag.ToString();
                        }
                    }
                }
            }

            string tbName = Convert.ToString(ctl.Tag);
            string s = tbName.Split(".".ToCharArray())[0];
            string commandText = String.Format("update ctAppProperty set PropertyValue = @value where PropertyName = '{0}'", s);
            if (tbName.IndexOf(".") != -1)
            {
                string s2 = tbName.Split(".".ToCharArray())[1];
                commandText = commandText + String.Format(" and PropertyGroup = '{0}'", s2);
            }
            SqlCommand command = new SqlCommand(commandText, cn);
            // ?? turns null into "", so the parameter always carries a string. AddWithValue infers
            // nvarchar from it.
            command.Parameters.AddWithValue("@value", value ?? "");
            // Joins the caller's transaction so these writes commit or roll back together with the
            // script.
            command.Transaction = t;
            command.ExecuteNonQuery();
            return true;
        }

        #region Event Handlers

        /// <summary>
        /// Load runs after InitializeComponent, so every control exists when SetFields fills it.
        /// </summary>
        private void PTConfig_Load(object sender, System.EventArgs e)
        {
            SetFields();
            
        }

        private void btnNext_Click(object sender, System.EventArgs e)
        {
            int selectedIndex = tcSection.SelectedIndex;
            // Only the current tab is checked. On failure the user stays on it, with focus on the
            // failing field.
            if (!DoValidate(tcSection.SelectedTab.Tag))
                return;

            if (selectedIndex < tcSection.TabPages.Count)
            {
                selectedIndex++;
                // Setting SelectedIndex raises tcSection_SelectedIndexChanged. That handler
                // updates the buttons and, on the last tab, the summary.
                tcSection.SelectedIndex = selectedIndex;
            }
        }

        private void btnBack_Click(object sender, System.EventArgs e)
        {
            // Back also validates, so the buttons cannot leave an invalid tab in either direction.
            if (!DoValidate(tcSection.SelectedTab.Tag))
                return;

            int selectedIndex = tcSection.SelectedIndex;
            // Index 0 is the first tab, where Back is already disabled.
            if (selectedIndex > 0)
            {
                selectedIndex--;
                tcSection.SelectedIndex = selectedIndex;
            }
        }

        private void btnCancel_Click(object sender, System.EventArgs e)
        {
            // Exits the process through CloseApp. After a successful install this button reads
            // Close, and the exit code is a success code.
            CloseApp();
        }

        private void btnFinish_Click(object sender, System.EventArgs e)
        {
            if (DoValidate(_VALIDATE_ALL_DATA))
            {
                // The buttons are disabled during the blocking install, because the DoEvents calls
                // in the status helpers would otherwise let queued clicks run a second time.
                btnCancel.Enabled = false;
                bool back = btnBack.Enabled;
                btnBack.Enabled = false;
                bool finish = btnFinish.Enabled;
                btnFinish.Enabled = false;
                if (InstallDatabase())
                {
                    // Cancel becomes Close so the user can leave after keeping the wizard open
                    // with Ctrl. Back and Finish stay disabled.
                    btnCancel.Text = "Close";
                    btnCancel.Enabled = true;
                    MessageBox.Show(this, "Installation of Project Tracking successfully completed", this.Text);
                    // Holding Ctrl while the success message is dismissed keeps the wizard open
                    // instead of exiting.
                    if (ModifierKeys != Keys.Control)
                        CloseApp();

                }
                else
                {
                    // Restores the button states saved before the attempt so the user can correct
                    // values and retry.
                    btnBack.Enabled = back;
                    btnFinish.Enabled = finish;
                    btnCancel.Enabled = true;
                }
            }

        }

        private void tcSection_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            // The tabs run License, Application, Email, Database and Confirmation in the order
            // they were added, so index 4 is the last.
            bool isLastTab = (tcSection.SelectedIndex == tcSection.TabPages.Count - 1);
            btnNext.Enabled = !isLastTab;
            btnBack.Enabled = !(tcSection.SelectedIndex == 0);

            if (isLastTab)
            {
                // The summary is rebuilt before the check, so it shows the current values even
                // when a tab fails.
                SetStatusText();
                // Tab headers can be clicked without pressing Next, so everything is validated
                // again here. Finish stays disabled until every tab passes.
                btnFinish.Enabled = DoValidate(_VALIDATE_ALL_DATA) ? isLastTab : false;
            }
        }

        private void cbAuthenticate_CheckedChanged(object sender, System.EventArgs e)
        {
            // Runs both for user clicks and for programmatic changes, including SetFieldValue
            // loading the stored flag.
            EnableSmtpAutFields(cbAuthenticate.Checked);
        }

        /// <summary>
        /// Enter is consumed here for every control, so it never reaches the focused control. It
        /// presses Next whenever that button is visible.
        /// </summary>
        protected override bool ProcessCmdKey(ref System.Windows.Forms.Message msg, System.Windows.Forms.Keys keyData)
        {
            // keyData includes modifier bits, so only a bare Enter matches. Ctrl+Enter or
            // Shift+Enter go to the base handler.
            switch (keyData)
            {
				case Keys.Enter:
					if (btnNext.Visible)
						btnNext.PerformClick();
					else if (btnFinish.Enabled)
						btnFinish.PerformClick();
					return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }
        #endregion

        /// <summary>
        /// Clears the login so UpdateAppConfig writes empty uid and pwd under Windows
        /// authentication.
        /// </summary>
        private void rbWinAuth_CheckedChanged(object sender, EventArgs e)
        {
            // CheckedChanged fires on both check and uncheck. Switching back to SQL Server
            // re-enables the boxes but leaves them empty.
            label3.Enabled = !rbWinAuth.Checked;
            txtUserId.Enabled = !rbWinAuth.Checked;
            label4.Enabled = !rbWinAuth.Checked;
            txtPassword.Enabled = !rbWinAuth.Checked;
            if (rbWinAuth.Checked)
            {
                txtUserId.Text = "";
                txtPassword.Text = "";
            }
        }

        /// <summary>
        /// The whole file becomes the key, including any trailing line break.
        /// Convert.FromBase64String ignores white space when the key is checked.
        /// </summary>
        private void btnLoadLicence_Click(object sender, EventArgs e)
        {
            DialogResult res = fdOpen.ShowDialog();
            // Only Cancel stops here. Any other result goes on to read the chosen file.
            if (res == DialogResult.Cancel)
                return;

            String filename = fdOpen.FileName;
            String content = null;
            StreamReader sr = null;
            try
            {
                // A missing or locked file throws here, and the catch shows its message. The box
                // then keeps its previous text.
                sr = new StreamReader(filename);
                content = sr.ReadToEnd();
                txtLicenceNum.Text = content;
            }
            catch (Exception x)
            {
                MessageBox.Show(x.Message, this.Text);
            }
            finally
            {
                // Closing in finally releases the file even when reading fails.
                if (sr != null)
                    sr.Close();
            }
        }

        /// <summary>
        /// Fills placeholder values so the summary and the stored properties are not empty.
        /// DoValidateLicenseTab accepts a trial without checking the key. Unchecking Trial leaves
        /// these values in place.
        /// </summary>
        private void rbTrial_CheckedChanged(object sender, EventArgs e)
        {
            // The handler runs both when Trial is checked and when another type is chosen, which
            // re-enables the groups.
            grp2.Enabled = !rbTrial.Checked;
            grp3.Enabled = !rbTrial.Checked;
            cmbNumberOfLicenses.Enabled = !rbTrial.Checked;

            if (rbTrial.Checked)
            {
                txtFirstName.Text = "Trial";
                txtLastName.Text = "Trial";
                txtCompany.Text = "Trial";
                txtLicenceNum.Text = "Trial";
                // "1" is one of the list's string items, so this selects it and
                // DoValidateLicenseTab's count check would pass.
                cmbNumberOfLicenses.SelectedItem = "1";
            }

        }

        /// <summary>
        /// This runs on every change, so clearing the box or typing a non-number resets it to 15.
        /// Setting Text raises this event once more, this time with a valid value. Negative numbers
        /// are accepted.
        /// </summary>
        private void txtExpiryTime_TextChanged(object sender, EventArgs e)
        {
            try
            {
                // Convert.ToInt32 throws for empty text, for non-digits and for values outside the
                // Int32 range. "99999999999" is reset to 15 just like "abc".
                int i = Convert.ToInt32(txtExpireTime.Text);
            }
            catch
            {
                MessageBox.Show("Not valid integer value", this.Text);
                txtExpireTime.Text = "15";
                txtExpireTime.SelectAll();
                txtExpireTime.Focus();
            }
        }

		private void btnCheckEmail_Click(object sender, EventArgs e)
		{
			// The test mail is sent through the database server, so its connection details must be
			// filled in first.
			if (checkDbSettings())
			{
				// clear status label
				lblEmailInfo.Text = "";

				// open new form
				EmailAddressTo emailTo = new EmailAddressTo(this);
				// Show opens the address form without blocking, so this method returns at once and
				// the wizard stays usable.
				emailTo.Show();
			}
			else
				MessageBox.Show("Must enter all database parameters!",this.Text);
		}

		/// <summary>
		/// Drops the database named in the ConnectionString setting of targetDir\Web.config. If the
		/// setting is missing or the drop fails, it shows the message and returns false.
		/// </summary>
		private static bool DropDatabaseOnUninstall(string targetDir)
		{
            // used on uninstall, web setup call this function
            XmlDocument doc = new XmlDocument();

            // A missing Web.config throws here, outside the try below, so the exception leaves
            // this method and Main.
            doc.Load(targetDir + @"\Web.config");
            string cnString = null;
            string database = null;

            // If several ConnectionString entries exist, the last one wins for both the connection
            // string and the database name.
            foreach (XmlNode n in doc["configuration"]["appSettings"])
            {
                // is this xml node ?
                if (n.Name == "add" && n.Attributes.GetNamedItem("key").Value == "ConnectionString")
                {
                    XmlAttribute a = (XmlAttribute)n.Attributes.GetNamedItem("value");
                    string s = a.Value;
                    cnString = s;
                    string[] items = s.Split(";".ToCharArray());

                    foreach (string cnItem in items)
                    {
                        if (cnItem.Trim().Length > 0)
                        {
                            string key = cnItem.Split("=".ToCharArray())[0];
                            // Only the database key is needed here. The full string is used
                            // unchanged to connect.
                            string val = cnItem.Split("=".ToCharArray())[1];

                            switch (key)
                            {
                                case "database":
                                    // The name is whatever follows "database=". A string that
                                    // names the database with another key leaves it null.
                                    database = val;
                                    break;

                            }
                        }
                    }
                }
            }
            {
                {
                    try
                    {
                        SqlCommand command = new SqlCommand();
                        if (cnString[cnString.Length - 1] != ';') cnString += ";";
                        // pooling=false gives a dedicated connection that is not taken from or
                        // returned to the pool.
                        command.Connection = new SqlConnection(cnString + "pooling=false");
                        command.Connection.Open();
                        // The connection string names the database itself, so the session switches
                        // to master first. SINGLE_USER WITH ROLLBACK IMMEDIATE rolls back and
                        // disconnects other sessions, which would otherwise make DROP DATABASE
                        // fail while they are connected.
                        command.CommandText = "use master; ALTER DATABASE " + database + " SET SINGLE_USER WITH ROLLBACK IMMEDIATE; drop database  " + database;
                        command.ExecuteNonQuery();
                        return true;
                    }
                    catch (Exception x)
                    {
                        MessageBox.Show(x.Message);
                    }

                    // Reached only after the catch. The success path returns inside the try.
                    return false;
                }
            }
        }

        /// <summary>
        /// Inserts "with encryption " just before the AS that starts the body of the first CREATE
        /// PROCEDURE in a batch. An AS followed by a type name is a parameter type, and the
        /// lookahead skips it. The short form CREATE PROC and CREATE FUNCTION are left unchanged.
        /// </summary>
        private String EncodeProceduresInRelease(String s)
        {
            // encode sp sources
            String pattern = @"(\bCREATE\W+PROCEDURE\b(.|\n)+?)\bas(?!(\W+(bigint|int|smallint|tinyint|bit|decimal|numeric|money|smallmoney|float|real|datetime|smalldatetime|char|varchar|text|nchar|nvarchar|ntext|binary|varbinary|image|cursor|sql variant|table|timestamp|uniqueidentifier)))";
            // IgnoreCase lets "create procedure" and "AS" match in any case. Without Singleline,
            // '.' does not match a newline, which the (.|\n) group supplies.
            Match m = System.Text.RegularExpressions.Regex.Match(s, pattern, RegexOptions.IgnoreCase);
            // A failed Match has an empty Value, so its Length is 0.
            if (m.Length != 0)
            {
                // The match ends with the two letters of AS, so Index + Length - 2 is where AS
                // begins. "CREATE PROCEDURE p @a int AS SELECT 1" becomes "CREATE PROCEDURE p @a
                // int with encryption AS SELECT 1".
                s = s.Insert(m.Index + m.Length - 2, "with encryption ");
            }

            return s;
        }

        /// <summary>
        /// Returns the first create, drop or alter of a table, view, procedure, function, index or
        /// trigger, together with its name, for the error report, or "" when there is none. A space
        /// is appended so a name at the very end still has the whitespace the pattern needs.
        /// "CREATE TABLE dbo.Task (" gives "CREATE TABLE dbo.Task ".
        /// </summary>
        private string GetScriptOperation(String s)
        {
            // get first script command
            String pattern = @"\b(create|drop|alter)\W+((unique|clustered|nonclustered)\W+)*(table|function|procedure|view|proc|index|trigger)\b\W+(.)+?( |\n|\t|\r)+";

            Match m = System.Text.RegularExpressions.Regex.Match(s + " ", pattern, RegexOptions.IgnoreCase);
            if (m.Length != 0)
            {
                // Only CR LF pairs and tabs become spaces. A lone LF stays in the returned text.
                return System.Text.RegularExpressions.Regex.Replace(m.Value, @"((\r\n)|\t)", " ");
            }

            return "";
        }

		#endregion

		#region HelpDialogClass
		#endregion     
	}
}
