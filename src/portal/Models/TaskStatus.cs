namespace portal.Models {
    /// <summary>
    /// Represents the status of a task throughout its lifecycle.
    /// </summary>
    public enum TaskStatus {
        /// <summary>
        /// Indicates that the task is awaiting for approval.
        /// </summary>
        Pending,

        /// <summary>
        /// Indicates that the approved task is processed by staff.
        /// </summary>
        Active,

        /// <summary>
        /// Indicates that the approved task has been locked by manager/admin for audit or final processing.
        /// </summary>
        Locked,

        /// <summary>
        /// Indicates that the task was cancelled.
        /// </summary>
        Cancelled
    }
}
