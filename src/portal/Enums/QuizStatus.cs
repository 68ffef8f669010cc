/*
 * Quiz states in declared order; Draft is 0, Completed is 4.
 */
namespace portal.Enums
{
    public enum QuizStatus
    {
        Draft,
        Published,
        NotStarted,
        InProgress,
        Completed
    }
}
