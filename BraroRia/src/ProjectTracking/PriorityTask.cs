/*
 * Task priority levels numbered 1 through 5, from Blocker = 1 to Trivial = 5.
 */
namespace BraroRia.ProjectTracking
{
    public enum PriorityTask
    {
        Blocker = 1,
        Critical,
        Major,
        Minor,
        Trivial
    }
}
