/*
 * Left-pads an integer with zeros to a minimum width, so 42 with 5 digits gives 00042; longer
 * numbers are never cut.
 */
namespace portal.Extensions;

public static class NumberExtensions
{
    public static string PadWithZeros(this int number, int totalDigits)
    {
        return number.ToString().PadLeft(totalDigits, '0');
    }
}
