/*
 * Generic CRUD contract like IBaseService, but update and delete take a long id while reads take
 * an int, and create may return null. The four-parameter form fixes the filter to
 * BaseFilterWithOnlyIdDTO.
 */
using portal.DTOs;

namespace portal.Services {
    public interface IBaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, TFilterDTO> {
        Task<IEnumerable<TReadDTO>> GetAllAsync();
        Task<PagedResponse<TReadDTO>> GetAllAsync(TFilterDTO filter);
        Task<TReadDTO?> GetByIdAsync(int id);
        Task<TReadDTO?> CreateAsync(TCreateDTO dto);
        Task<TReadDTO?> UpdateAsync(long id, TUpdateDTO dto);
        Task<bool> DeleteAsync(long id);
    }
}

namespace portal.Services {
    public interface IBaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO> : IBaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO, BaseFilterWithOnlyIdDTO> {
    }
}
