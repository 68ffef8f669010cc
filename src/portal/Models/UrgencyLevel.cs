namespace portal.Models {
    /// <summary>
    /// Represents the level of urgency for a task.
    /// </summary>
    public enum UrgencyLevel {
        /// <summary>
        /// Indicates low urgency, where the task can be completed over an extended period
        /// without immediate attention.
        /// </summary>
        Low,

        /// <summary>
        /// Represents a task with medium urgency, requiring attention within a reasonable timeframe
        /// but not necessitating immediate action.
        /// </summary>
        Medium,

        /// <summary>
        /// Represents a high level of urgency for a task, indicating that immediate attention
        /// and prompt action is required.
        /// </summary>
        High,

        /// <summary>
        /// Signifies a task encountered situations that demand immediate review
        /// and immediately resolved.
        /// </summary>
        Urgent,

        /// <summary>
        /// Signifies a task currently processing by manager
        /// </summary>
        Critical
    }
}
