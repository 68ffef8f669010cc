namespace portal.Enums
{
    public enum EmploymentStatus
    {
        Active,
        SickLeave,
        MaternityLeave,
    }
}
