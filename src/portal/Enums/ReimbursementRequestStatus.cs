namespace portal.Enums {
  /// <summary>
  /// Legacy status, no longer used
  /// </summary>
  public enum ReimbursementRequestStatus {
    /// <summary>
    /// Approved is 2 here but 3 in ReimbursementRequestWorkflowStatus; map between them by name,
    /// not by number.
    /// </summary>
    Draft,
    Pending,
    Approved,
    Rejected,
    Posted,
    Closed
  }
}
