using portal.Enums;

namespace portal.Models;

/// <summary>
/// Base of the int-keyed entities: the interceptor stamps CreatedAt, UpdatedAt and AuditInfo.
/// </summary>
public abstract class BaseModel
{
    public int Id { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
    public AuditInfo AuditInfo { get; set; } = new();
}

/// <summary>
/// Base of the entities keyed by a bigint Id alone, with no timestamps.
/// </summary>
public abstract class BaseModelWithOnlyId
{
    public long Id { get; set; }
}

/// <summary>
/// Owned by every BaseModel; configured by AuditInfoConfiguration.
/// </summary>
public class AuditInfo
{
    public int? CreatedById { get; set; }
    public Employee? CreatedBy { get; set; }
    public int? UpdatedById { get; set; }
    public Employee? UpdatedBy { get; set; }
}

/// <summary>
/// Owned record state; configured by LifeCycleInfoConfiguration.
/// </summary>
public class LifeCycleInfo
{
    public RecordStatus Status { get; set; }
    public bool IsArchived { get; set; }
    public string? ArchiveReference { get; set; }
}
