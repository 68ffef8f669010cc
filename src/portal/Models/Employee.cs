using portal.Enums;

namespace portal.Models;

/// <summary>
/// The employee as far as this part of the portal reads it; the rest belongs to the HR part.
/// </summary>
public class Employee
{
    public int Id { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public string? MiddleName { get; set; }
    public string LastName { get; set; } = string.Empty;

    public EmployeePersonalInfo? PersonalInfo { get; set; }
    public EmployeeCompanyInfo? CompanyInfo { get; set; }
}

public class EmployeePersonalInfo
{
    public int Id { get; set; }
    public int EmployeeId { get; set; }
    public DateTime DateOfBirth { get; set; }
}

public class EmployeeCompanyInfo
{
    public int Id { get; set; }
    public int EmployeeId { get; set; }
    public EmploymentStatus EmploymentStatus { get; set; }
    public bool IsOnProbation { get; set; }
    public double AnnualLeaveTotalDays { get; set; }
}
