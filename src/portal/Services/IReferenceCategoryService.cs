/*
 * Manages reference categories keyed by long ids. It covers listing with an optional domain
 * filter, create, update and delete, children of a parent, and refreshing a cached path for one
 * category. Lookup and update may return null.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface IReferenceCategoryService
{
    Task<IEnumerable<ReferenceCategory>> GetAllAsync(string? domain = null);
    Task<ReferenceCategory?> GetByIdAsync(long id);
    Task<ReferenceCategory> CreateAsync(CreateReferenceCategoryDTO dto);
    Task<ReferenceCategory?> UpdateAsync(long id, UpdateReferenceCategoryDTO dto);
    Task<bool> DeleteAsync(long id);
    Task<List<ReferenceCategory>> GetChildrenAsync(long parentId);
    Task RefreshPathCacheAsync(long id);
}
