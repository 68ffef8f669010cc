namespace portal.Jobs;

/// <summary>
/// amount is a double, so half days such as 0.5 are allowed; both results are employee counts, and
/// 0 means none changed.
/// </summary>
public interface ILeaveOffService {
  /// <summary>
  /// Tăng LeaveOffDays cho tất cả nhân viên đang làm việc (Working)
  /// </summary>
  /// <param name="amount">Số ngày muốn tăng (mặc định 1 ngày)</param>
  /// <returns>Số lượng nhân viên đã được cập nhật</returns>
  Task<int> IncrementLeaveOffDaysAsync(double amount = 1);

  /// <summary>
  /// Reset LeaveOffDays về 0 cho tất cả nhân viên vào dịp Tết Nguyên Đán
  /// </summary>
  /// <param name="cutoffDate">Ngày cutoff (VD: ngày 1 hoặc rằm tháng Giêng)</param>
  /// <param name="carryOver">Có chuyển ngày còn lại sang năm sau không (mặc định false)</param>
  /// <returns>Số lượng nhân viên đã được reset</returns>
  Task<int> ResetLeaveOffDaysAsync(DateTime cutoffDate, bool carryOver = false);
}
