using portal.Models;

namespace portal.DTOs;

public class UserDashboardDTO
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public List<UserDashboardWidgetDTO> Widgets { get; set; } = new();
}

public class UserDashboardWidgetDTO
{
    public string WidgetKey { get; set; } = string.Empty;
    public int ColumnIndex { get; set; }
    public int Order { get; set; }
}

public class CreateOrUpdateDashboardDTO
{
    public List<UserDashboardWidgetDTO> Widgets { get; set; } = new();
}

/// <summary>
/// One dashboard column with its built widgets in order.
/// </summary>
public class DashboardColumnDTO
{
    public int ColumnIndex { get; set; }
    public List<Widget> Widgets { get; set; } = new();
}
