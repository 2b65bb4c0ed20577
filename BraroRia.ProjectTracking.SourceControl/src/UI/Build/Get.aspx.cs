namespace BraroRia.ProjectTracking.SourceControl.UI.Build
{
	/// <summary>
	/// Gets the output files of the build ?BuildId= into its build folder through the client
	/// component (script btnOk_onclick: Download()); then back.
	/// </summary>
	public class Get : Build
	{
		protected override string GetPageName()
		{
			return "Get Build Output";
		}

		/// <summary>
		/// The output files are the second result set of sp_scGetBuild.
		/// </summary>
		protected override string FilesTable
		{
			get
			{
				return "Table1";
			}
		}

		protected override string NoFilesMessage
		{
			get
			{
				return "The build has no output files.";
			}
		}
	}
}
