/*
 * Before every save, sync or async, this interceptor adjusts tracked entities in two passes. It
 * first applies lifecycle rules: new records are reset to active, and deletes become soft deletes.
 * It then stamps UTC timestamps and the current employee's id into the audit fields. The employee
 * id comes from the NameIdentifier claim of the current HTTP user; without a request, the audit
 * ids are left null. The lifecycle pass must run first, so that entries turned from Deleted into
 * Modified also receive UpdatedAt and UpdatedById.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using portal.Models;
using System.Security.Claims;

namespace portal.Db;

public class AppDbContextSaveChangesInterceptor : SaveChangesInterceptor
{
    private readonly IHttpContextAccessor _httpContextAccessor;

    public AppDbContextSaveChangesInterceptor(IHttpContextAccessor httpContextAccessor)
    {
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Returns -1 only when there is no HttpContext. Inside a request, a missing claim throws, so a
    /// save made by a request without a signed-in user fails. A claim of "42" gives 42, while "abc"
    /// throws InvalidOperationException.
    /// </summary>
    private int GetCurrentEmployeeId()
    {
        if (_httpContextAccessor.HttpContext is { } httpContext)
        {
            var employeeId = httpContext.User.FindFirst(ClaimTypes.NameIdentifier)?.Value;

            if (string.IsNullOrWhiteSpace(employeeId))
            {
                throw new UnauthorizedAccessException(
                    "Phiên đăng nhập hết hạn. Vui lòng quay lại trang chủ Portal đăng nhập lại. Đây là quy trình bảo mật thông tin."
                );
            }

            if (!int.TryParse(employeeId, out var id))
            {
                throw new InvalidOperationException(
                    $"Claim 'Id' is not a valid integer (value: {employeeId})."
                );
            }

            return id;
        }
        return -1;
    }

    public override InterceptionResult<int> SavingChanges(
        DbContextEventData eventData, 
        InterceptionResult<int> result)
    {
        // By this point, SetLifeCycleDefaults has turned Deleted entries into Modified ones, so
        // the audit pass treats each soft delete as an update.
        SetLifeCycleDefaults(eventData.Context);
        SetAuditFields(eventData.Context);
        return base.SavingChanges(eventData, result);
    }

    public override ValueTask<InterceptionResult<int>> SavingChangesAsync(
        DbContextEventData eventData, 
        InterceptionResult<int> result, 
        CancellationToken cancellationToken = default)
    {
        // Both passes run synchronously before the base call, so the async path stamps exactly the
        // same fields as the sync path.
        SetLifeCycleDefaults(eventData.Context);
        SetAuditFields(eventData.Context);
        return base.SavingChangesAsync(eventData, result, cancellationToken);
    }

    private void SetAuditFields(DbContext? context)
    {
        if (context == null)
        {
            return;
        }

        var now = DateTime.UtcNow;
        // Read once per save, so every entry in the batch shares one employee id and one
        // timestamp. If this throws, the lifecycle changes already made to the tracker stay in
        // place.
        var employeeId = GetCurrentEmployeeId();
        // -1 means no request (a background job): no employee to record, so the audit ids stay empty.
        int? auditEmployeeId = employeeId == -1 ? null : employeeId;

        // 1. Collect the added or modified entries currently in the context
        var entries = context.ChangeTracker.Entries<BaseModel>()
            .Where(e => e.State == EntityState.Added || e.State == EntityState.Modified)
            .ToList();

        // 2. Handle Entity Properties
        foreach (var entry in entries)
        {
            // Entries<BaseModel> limits this pass to BaseModel entities, so other tracked types
            // get no timestamps.
            var entity = entry.Entity;

            if (entry.State == EntityState.Added)
            {
                entity.CreatedAt = now;
                entity.UpdatedAt = now;
                // Ensure marked as modified so EF applies the change
                entry.Property(nameof(BaseModel.CreatedAt)).IsModified = true;
                entry.Property(nameof(BaseModel.UpdatedAt)).IsModified = true;
            }
            else if (entry.State == EntityState.Modified)
            {
                // Prevent CreatedAt from being accidentally updated
                entry.Property(nameof(BaseModel.CreatedAt)).IsModified = false; 
                
                // Excluding CreatedAt keeps a stale or default in-memory value from overwriting
                // the stored creation time.
                entity.UpdatedAt = now;
                // Force the UpdatedAt property to be part of the update
                entry.Property(nameof(BaseModel.UpdatedAt)).IsModified = true;
            }
        }

        // 3. Handle the AuditInfo reference
        var auditableEntries = context.ChangeTracker.Entries()
            .Where(e => (e.Entity is BaseModel) && 
                        (e.State == EntityState.Added || e.State == EntityState.Modified))
            .Where(e => e.References.Any(r => r.Metadata.Name == nameof(BaseModel.AuditInfo)))
            .ToList();

        // Only BaseModel entries with a navigation named AuditInfo reach this loop.
        foreach (var entry in auditableEntries)
        {
            var auditRef = entry.References.FirstOrDefault(r => r.Metadata.Name == nameof(BaseModel.AuditInfo));

            // When the AuditInfo reference holds no object, TargetEntry is null and the entry is
            // skipped.
            if (auditRef?.TargetEntry is { } auditEntry)
            {
                if (entry.State == EntityState.Added)
                {
                    auditEntry.CurrentValues[nameof(AuditInfo.CreatedById)] = auditEmployeeId;
                    auditEntry.CurrentValues[nameof(AuditInfo.UpdatedById)] = auditEmployeeId;
                }
                else if (entry.State == EntityState.Modified)
                {
                    auditEntry.CurrentValues[nameof(AuditInfo.UpdatedById)] = auditEmployeeId;
                    // For example, an edit by employee 7 sets UpdatedById to 7 and forces it into
                    // the UPDATE, while CreatedById keeps its stored value.
                    auditEntry.Property(nameof(AuditInfo.UpdatedById)).IsModified = true;
                }
            }
        }
    }

    private void SetLifeCycleDefaults(DbContext? context)
    {
        if (context == null)
        {
            return;
        }

        // Uses reflection over every tracked entry, not just BaseModel ones. Only entities whose
        // LifeCycle property holds a LifeCycleInfo are changed.
        foreach (var entry in context.ChangeTracker.Entries())
        {
            var lifeCycleProperty = entry.Entity.GetType().GetProperty("LifeCycle");
            var lifecycle = lifeCycleProperty?.GetValue(entry.Entity) as LifeCycleInfo;
            if (lifecycle is null) continue;

            if (entry.State == EntityState.Added)
            {
                // Force defaults for new entities
                lifecycle.Status = Enums.RecordStatus.Active;
                // New records always start active and unarchived, whatever values the caller set.
                lifecycle.IsArchived = false;
                lifecycle.ArchiveReference = null;
            }
            else if (entry.State == EntityState.Deleted)
            {
                // SOFT DELETE TRANSFORMATION
                entry.State = EntityState.Modified;
                // The entry is now Modified, so no DELETE is issued and the row stays stored with
                // Status Inactive.
                lifecycle.Status = Enums.RecordStatus.Inactive;
            }
        }
    }
}
