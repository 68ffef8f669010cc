namespace portal.Enums;

/// <summary>
/// Trạng thái dự án
/// </summary>
public enum ProjectStatusEnum
{
    /// <summary>
    /// Đang lập kế hoạch / Nháp
    /// </summary>
    Draft = 0,

    /// <summary>
    /// Đang triển khai / Hoạt động
    /// </summary>
    Active = 1,

    /// <summary>
    /// Tạm dừng
    /// </summary>
    OnHold = 2,

    /// <summary>
    /// Hoàn thành
    /// </summary>
    Completed = 3,

    /// <summary>
    /// Đã hủy / Thất bại
    /// </summary>
    Cancelled = 4
}
