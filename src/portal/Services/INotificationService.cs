/*
 * Extends base notification CRUD with listing by employee and marking one notification, or all of
 * an employee's, as read.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface INotificationService : IBaseService<Notification, NotificationDTO, NotificationCreateDTO, NotificationUpdateDTO>
{
    Task<IEnumerable<NotificationDTO>> GetByEmployeeIdAsync(int employeeId);
    Task MarkAsReadAsync(int id);
    Task<bool> MarkAllAsReadAsync(int employeeId);
}
