/*
 * Vendor entity on BaseModel with contact, tax and bank details, each string length-capped by
 * MaxLength.
 */
using System.ComponentModel.DataAnnotations;
using portal.Models;

namespace portal.Model;

public class Vendor: BaseModel

{
    /// <summary>
    /// Only Name is required, and the other strings are nullable.
    /// </summary>
    [Required]
    [MaxLength(200)]
    public string Name { get; set; }

    [MaxLength(200)]
    public string? ContactName { get; set; }

    [MaxLength(200)]
    public string? Email { get; set; }

    [MaxLength(50)]
    public string? Phone { get; set; }

    [MaxLength(300)]
    public string? Address { get; set; }

    [MaxLength(100)]
    public string? TaxCode { get; set; }

    [MaxLength(100)]
    public string? BankName { get; set; }

    [MaxLength(100)]
    public string? BankAccountNumber { get; set; }
    [MaxLength(100)]
    public string? BankAccountHolder { get; set; }
    [MaxLength(500)]
    public string? Notes { get; set; }

    /// <summary>
    /// Non-nullable enum, so it defaults to the enum's zero value when unset.
    /// </summary>
    public VendorStatus Status { get; set; }
}
