namespace portal.Enums;

/// <summary>
/// Numbers follow declaration order, not workflow order: Pending is 3, after Archived at 2, and
/// Approved is 7. An unset value reads as Draft, not Unknown (11).
/// </summary>
public enum DocumentStatusEnum
{
    /// <summary>
    /// Tài liệu đang ở trạng thái nháp, chưa hoàn thành
    /// </summary>
    Draft,

    /// <summary>
    /// Tài liệu đã được xuất bản và có thể truy cập
    /// </summary>
    Published,

    /// <summary>
    /// Tài liệu đã được lưu trữ, không còn sử dụng hoạt động
    /// </summary>
    Archived,

    /// <summary>
    /// Tài liệu đang chờ phê duyệt
    /// </summary>
    Pending,

    /// <summary>
    /// Tài liệu đã bị từ chối
    /// </summary>
    Rejected,

    /// <summary>
    /// Tài liệu đã bị hủy bỏ
    /// </summary>
    Cancelled,

    /// <summary>
    /// Tài liệu đã hết hạn
    /// </summary>
    Expired,

    /// <summary>
    /// Tài liệu đã được phê duyệt
    /// </summary>
    Approved,

    /// <summary>
    /// Tài liệu đang hoạt động
    /// </summary>
    Active,

    /// <summary>
    /// Tài liệu đã ngừng hoạt động
    /// </summary>
    Inactive,

    /// <summary>
    /// Tài liệu đã được xem xét
    /// </summary>
    Reviewed,

    /// <summary>
    /// Trạng thái không xác định
    /// </summary>
    Unknown
}
