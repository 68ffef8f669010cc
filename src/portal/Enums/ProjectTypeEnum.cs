namespace portal.Enums;

/// <summary>
/// Loại dự án lắp đặt điện nước
/// </summary>
public enum ProjectTypeEnum
{
    /// <summary>
    /// MEP - Mechanical, Electrical, Plumbing
    /// </summary>
    MEP = 1,

    /// <summary>
    /// HVAC - Heating, Ventilation, Air Conditioning
    /// </summary>
    HVAC = 2,

    /// <summary>
    /// Hệ thống điện
    /// </summary>
    Electrical = 3,

    /// <summary>
    /// Hệ thống cấp thoát nước
    /// </summary>
    Plumbing = 4,

    /// <summary>
    /// Dự án cải tạo/nâng cấp
    /// </summary>
    Renovation = 5,

    /// <summary>
    /// Dự án xây dựng mới (New construction)
    /// </summary>
    Civil = 6,
}
