namespace portal.Models
{
    /// <summary>
    /// A widget definition: which widget the dashboard may show, and to whom.
    /// </summary>
    public class WidgetDefinition : BaseModelWithOnlyId
    {
        public string Key { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string? Description { get; set; }
        public bool IsActive { get; set; } = true;
        /// <summary>
        /// Empty: everyone; else a user holding any one of them.
        /// </summary>
        public List<string> RequiredPermissions { get; set; } = new();
    }

    /// <summary>
    /// A user's dashboard layout; its widgets load with it.
    /// </summary>
    public class UserDashboard
    {
        public int Id { get; set; }
        public int UserId { get; set; }
        public List<UserDashboardWidget> Widgets { get; set; } = new();
    }

    public class UserDashboardWidget
    {
        public string WidgetKey { get; set; } = string.Empty;
        public int ColumnIndex { get; set; }
        public int Order { get; set; }
    }

    /// <summary>
    /// Who and when a widget is built for.
    /// </summary>
    public class WidgetContext
    {
        public int? EmployeeId { get; set; }
        public DateOnly Today { get; set; }
    }

    /// <summary>
    /// A built widget card: title, summary, sections of items, hints.
    /// </summary>
    public class Widget
    {
        public string Key { get; set; } = string.Empty;
        public string TitleLabel { get; set; } = string.Empty;
        public string? TitleColor { get; set; }
        public WidgetSummary? Summary { get; set; }
        public List<WidgetSection> Sections { get; set; } = new();
        public List<string> Hints { get; set; } = new();
    }

    public class WidgetSummary
    {
        public string WidgetSummaryTitle { get; set; } = string.Empty;
        public List<WidgetSummaryItem> Items { get; set; } = new();
    }

    public class WidgetSummaryItem
    {
        public string Label { get; set; } = string.Empty;
        public string Value { get; set; } = string.Empty;
    }

    public class WidgetSection
    {
        public string SectionLabel { get; set; } = string.Empty;
        public string? SectionColor { get; set; }
        public List<WidgetItem> Items { get; set; } = new();
    }

    public class WidgetItem
    {
        public string WidgetItemLabel { get; set; } = string.Empty;
        public string? WidgetItemValue { get; set; }
        public string? WidgetItemUrl { get; set; }
        public string? WidgetItemStatus { get; set; }
    }
}
