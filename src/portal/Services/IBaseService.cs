/*
 * Generic CRUD contract over a model, its read, create and update DTOs and a filter DTO; the
 * filter overload returns a paged response. The four-parameter form sets the filter to
 * BaseFilterDTO.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services {
    public interface IBaseService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, TFilterDTO> {
        Task<PagedResponse<TReadDTO>> GetAllAsync(TFilterDTO filter);
        Task<IEnumerable<TReadDTO>> GetAllAsync();
        Task<TReadDTO?> GetByIdAsync(int id);
        Task<TReadDTO> CreateAsync(TCreateDTO dto);
        Task<TReadDTO?> UpdateAsync(int id, TUpdateDTO dto);
        Task<bool> DeleteAsync(int id);
    }
}

namespace portal.Services {
    public interface IBaseService<TModel, TReadDTO, TCreateDTO, TUpdateDTO> : IBaseService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, BaseFilterDTO> {
    }
}
