using Microsoft.AspNetCore.Mvc;
using portal.DTOs;
using portal.Models;
using portal.Services;

namespace portal.Controllers;

public abstract class BaseModelWithOnlyIdController<TModel, TReadDTO, TCreateDTO, TUpdateDTO> : BaseModelWithOnlyIdController<TModel, TReadDTO, TCreateDTO, TUpdateDTO, BaseFilterWithOnlyIdDTO>
    where TModel : BaseModelWithOnlyId
    where TReadDTO : BaseModelWithOnlyIdDTO
    where TCreateDTO : BaseModelWithOnlyIdCreateDTO
    where TUpdateDTO : BaseModelWithOnlyIdUpdateDTO
{
    protected BaseModelWithOnlyIdController(IBaseModelWithOnlyIdService<TModel, TReadDTO, TCreateDTO, TUpdateDTO> service) : base(service)
    {
    }
}
