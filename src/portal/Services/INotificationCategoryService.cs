/*
 * Declares notification-category operations over the id-only base service contract, with create
 * and update declared here and update taking a long id.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface INotificationCategoryService : IBaseModelWithOnlyIdService<NotificationCategory, NotificationCategoryDTO, NotificationCategoryCreateDTO, NotificationCategoryUpdateDTO>
{
    Task<NotificationCategoryDTO> CreateAsync(NotificationCategoryCreateDTO dto);
    Task<NotificationCategoryDTO> UpdateAsync(long id, NotificationCategoryUpdateDTO dto);
}
