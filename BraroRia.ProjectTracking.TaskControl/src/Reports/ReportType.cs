namespace BraroRia.ProjectTracking.TaskControl.Reports
{
	/// <summary>
	/// Determine reports available in report viewer.
	/// </summary>
	public enum ReportType
	{
		/// <summary>
		/// Values are implicitly numbered from 0 in the order listed. Reordering or inserting
		/// values changes any stored numbers.
		/// </summary>
		BehindSchedule,
		Changes,
		TimeSheets,
		CodeChanges,
		BehindEstimation
	}
}
