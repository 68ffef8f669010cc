namespace portal.Models {
    /// <summary>
    /// Lightweight model representing the current authenticated user's essential
    /// identity and access context.
    /// </summary>
    public interface ICurrentUserContext {
        /// <summary>Employee Id (Primary Key)</summary>
        int EmployeeId { get; }

        /// <summary>Employee code — unique per company</summary>
        string? EmployeeCode { get; }

        /// <summary>Full display name</summary>
        string FullName { get; }

        /// <summary>
        /// Flattened list of permissions from all assigned groups.
        /// Example: ["customers.view", "customers.create", "users.manage.*"]
        /// </summary>
        List<string> Permissions { get; }

        /// <summary>All group IDs assigned to this employee via EmployeeGroups</summary>
        List<int> GroupIds { get; }

        /// <summary>Position IDs the employee currently holds (from EmployeePositions)</summary>
        List<int> PositionIds { get; }

        /// <summary>Organization Entity IDs the employee belongs to (from EmployeeAssignments)</summary>
        List<int> OrganizationEntityIds { get; }

        /// <summary>Organization Entity IDs the employee manages (from ManagedEntityIds)</summary>
        List<int> ManagedOrganizationEntityIds { get; }

        /// <summary>Returns true if the employee belongs to a specific group.</summary>
        bool HasGroup(int groupId);

        /// <summary>Returns true if the employee holds a specific position.</summary>
        bool HasPosition(int positionId);
    }
}
