/*
 * Purchase order approval steps; CreateForm starts at 1, so the rest run 2 to 9 and 0 names no
 * member.
 */
namespace portal.Enums
{
    public enum PurchaseOrderStepType
    {
        CreateForm = 1,
        PurchasingManagerApprove,
        SiteManagerApprove,
        BiddingManagerApprove,
        SalesDirectorApprove,
        AccountantApprove,
        ChiefOfAccountantApprove,
        DeputyCEOApprove,
        ExecutiveApprove,
    }
}
