/// <summary>
/// Currency codes; declaration order fixes the integers, with VND as 0.
/// </summary>
public enum Currency
{
    VND,
    USD,
    EUR,
    GBP,
    JPY,
    AUD,
    CAD,
    CHF,
    CNY,
    SEK,
    NZD
}
