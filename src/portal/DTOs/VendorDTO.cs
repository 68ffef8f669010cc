/*
 * Holds the vendor shapes. The read model has status, role flags and nested contacts. Create
 * requires Name and can bring contacts along. Update makes every field nullable, so a request can
 * carry only some fields. The filter narrows by text, status and role flags. The role flags are
 * independent booleans, so one vendor can hold several roles at once.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace portal.DTOs;

public class VendorDTO : BaseModelDTO
{
    public string? Name { get; set; }
    public string? Website { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public string? Address { get; set; }
    public string? TaxCode { get; set; }
    public string? BankName { get; set; }
    public string? BankAccountNumber { get; set; }
    public string? BankAccountHolder { get; set; }
    public string? Notes { get; set; }
    public VendorStatus Status { get; set; }
    public bool IsVendor { get; set; }
    public bool IsSubcontractor { get; set; }
    public bool IsConsultant { get; set; }
    public bool IsSupplier { get; set; }
    public List<VendorContactPersonalDTO> Contacts { get; set; } = new List<VendorContactPersonalDTO>();
}

public class VendorCreateDTO : BaseModelCreateDTO
{
    /// <summary>
    /// Required rejects null, empty or whitespace Name values, and the length limit is 200.
    /// </summary>
    [Required]
    [MaxLength(200)]
    public string? Name { get; set; }

    [MaxLength(200)]
    public string? Website { get; set; }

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
    /// These initializers set false, which is already the default for bool. A create request with
    /// no flags makes a vendor with no role.
    /// </summary>
    public bool IsVendor { get; set; } = false;
    public bool IsSubcontractor { get; set; } = false;
    public bool IsConsultant { get; set; } = false;
    public bool IsSupplier { get; set; } = false;
    public bool IsContractor { get; set; } = false;

    /// <summary>
    /// This defaults to an empty list. ASP.NET Core model validation also checks each entry, so
    /// every contact needs a non-empty Name of at most 200 characters.
    /// </summary>
    public List<VendorContactPersonalCreateDTO> Contacts { get; set; } = new List<VendorContactPersonalCreateDTO>();
}

public class VendorUpdateDTO : BaseModelUpdateDTO
{
    [MaxLength(200)]
    public string? Name { get; set; }

    [MaxLength(200)]
    public string? Website { get; set; }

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
    /// Status and the role flags are nullable here, so a flag left out of an update binds null
    /// rather than false.
    /// </summary>
    public VendorStatus? Status { get; set; }
    public bool? IsVendor { get; set; }
    public bool? IsSubcontractor { get; set; }
    public bool? IsConsultant { get; set; }
    public bool? IsSupplier { get; set; }
    public bool? IsContractor { get; set; }

    /// <summary>
    /// Contacts is null when left out of an update. On create it defaults to an empty list.
    /// </summary>
    public List<VendorContactPersonalUpdateDTO>? Contacts { get; set; }
}

public class VendorFilterDTO : BaseFilterDTO
{
    public string? Name { get; set; }
    public string? Email { get; set; }
    public string? Phone { get; set; }
    public VendorStatus? Status { get; set; }
    public string? ContactName { get; set; }
    public bool? IsVendor { get; set; }
    public bool? IsSubcontractor { get; set; }
    public bool? IsConsultant { get; set; }
    public bool? IsSupplier { get; set; }
    /// <summary>
    /// Each flag criterion is nullable, so a filter that doesn't set it binds null rather than
    /// false.
    /// </summary>
    public bool? IsContractor { get; set; }
}
