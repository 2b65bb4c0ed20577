/*
 * Task status stages numbered 1 through 5, from Planning to HasErrors.
 */
namespace BraroRia.ProjectTracking
{
	public enum StatusTask
	{
		Planning = 1,
		Starting,
		InProcess,
		Finish,
		HasErrors		
	}
}
