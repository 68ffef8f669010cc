namespace portal.Enums
{
    public enum GeneralWorkflowStatusType
    {
        Draft,
        Pending,
        Onwaiting,
        Approved,
        Rejected,
    }
}
