/*
 * Declares one awaitable check on a file name that returns no value.
 */
using portal.Datas;
using Microsoft.EntityFrameworkCore;

namespace portal.Services
{
    public interface IFileNameValidationService
    {
        Task EnsureUniqueAsync(string fileName);
    }
}
