namespace BraroRia.ProjectTracking.SourceControl.UI.Build
{
	/// <summary>
	/// Gets the output files of the build ?BuildId= into its build folder through the client
	/// component (script btnOk_onclick: Download()); then back.
	/// </summary>
	public class Get : Build
	{
		protected override string GetPageName() { return "Get Build Output"; }
	}
}
