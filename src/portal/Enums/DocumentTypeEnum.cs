namespace portal.Enums;

/// <summary>
/// Loại tài liệu / hồ sơ lưu trữ
/// </summary>
public enum DocumentTypeEnum
{
    /// <summary>
    /// Hành chính & Quản trị: Quyết định, Công văn, Biên bản, Báo cáo, Thuyết trình, Hợp đồng (legacy)
    /// </summary>
    Administrative,

    /// <summary>
    /// Pháp lý & Nội quy: Điều lệ, Chính sách, Quy định ISO 9001/CMMI
    /// </summary>
    Legal,

    /// <summary>
    /// Tài chính - Kế toán
    /// </summary>
    FinancialAccounting,

    /// <summary>
    /// Hồ sơ Nhân sự (HRM): CV, Hợp đồng, Giấy khám sức khỏe
    /// </summary>
    HRRecords,

    /// <summary>
    /// Hồ sơ Dự án / Vận hành: Kỷ yếu, Hồ sơ dự thầu, Bản vẽ, Phụ kiện thiết bị
    /// </summary>
    ProjectOperational,

    /// <summary>
    /// Hồ sơ Chuyên môn & Thiết bị: Quy trình, Catalog, Sổ tay kỹ thuật
    /// </summary>
    SpecializedTechnical,

    /// <summary>
    /// Phục vụ nội bộ: Các quy trình, thủ tục, biểu mẫu nội bộ
    /// </summary>
    Internal,

    /// <summary>
    /// Khác: Các loại tài liệu lưu trữ khác
    /// </summary>
    Other
}
