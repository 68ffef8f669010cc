using portal.Enums;

namespace portal.Models
{
    /// <summary>
    /// A gate pass, as the widgets read it; the workflow itself belongs to another part of the portal.
    /// </summary>
    public class GatePassWorkflow : BaseModel
    {
        public string? MainId { get; set; }
        public GeneralWorkflowStatusType Status { get; set; }
        public DateTimeOffset GatePassStartTime { get; set; }
        public DateTimeOffset GatePassEndTime { get; set; }
        public int SenderId { get; set; }
        public Employee Sender { get; set; } = null!;
        public List<GatePassNode> GatePassNodes { get; set; } = new();
    }

    public class GatePassNode : BaseModel
    {
        public int GatePassWorkflowId { get; set; }
        public GeneralWorkflowStatusType Status { get; set; }
    }

    /// <summary>
    /// A leave request, as the widgets read it.
    /// </summary>
    public class LeaveRequestWorkflow : BaseModel
    {
        public GeneralWorkflowStatusType Status { get; set; }
        public DateTimeOffset StartDate { get; set; }
        public int EmployeeId { get; set; }
        public Employee Employee { get; set; } = null!;
    }

    /// <summary>
    /// A course, as the course widget reads it.
    /// </summary>
    public class InternalCourse : BaseModel
    {
        public string Name { get; set; } = string.Empty;
        public CourseStatus Status { get; set; }
    }

    /// <summary>
    /// An employee's place on a course.
    /// </summary>
    public class CourseEmployee
    {
        public int Id { get; set; }
        public int CourseId { get; set; }
        public InternalCourse Course { get; set; } = null!;
        public int EmployeeId { get; set; }
    }
}
