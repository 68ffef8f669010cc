/*
 * How often a code resets: Never (0), Yearly, Monthly or Daily.
 */
namespace portal.Enums
{
    public enum CodeResetPolicy
    {
        Never,
        Yearly,
        Monthly,
        Daily
    }
}
