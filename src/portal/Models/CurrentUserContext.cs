using System.Security.Claims;
using portal.Extensions;

namespace portal.Models;

/// <summary>
/// The current user, read from the claims of the request's bearer token.
/// </summary>
public class CurrentUserContext(IHttpContextAccessor httpContextAccessor) : ICurrentUserContext
{
    public const string PermissionClaim = "permission";

    private ClaimsPrincipal? User => httpContextAccessor.HttpContext?.User;

    public int EmployeeId => httpContextAccessor.HttpContext.GetEmployeeId();
    public string? EmployeeCode => null;
    public string FullName => User?.FindFirst(ClaimTypes.Name)?.Value ?? string.Empty;
    public List<string> Permissions => User?.FindAll(PermissionClaim).Select(c => c.Value).ToList() ?? new();
    public List<int> GroupIds => new();
    public List<int> PositionIds => new();
    public List<int> OrganizationEntityIds => new();
    public List<int> ManagedOrganizationEntityIds => new();

    public bool HasGroup(int groupId) => GroupIds.Contains(groupId);
    public bool HasPosition(int positionId) => PositionIds.Contains(positionId);
}
