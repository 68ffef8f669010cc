/*
 * Generic AutoMapper base profiles that give an entity its standard maps to and from its read,
 * create and update DTOs. For timestamped models, reading converts CreatedAt and UpdatedAt to user
 * time, and the create and update maps never write Id or either timestamp. For Id-only models,
 * updates copy only non-null source members, so unset fields in an update DTO leave the model
 * unchanged.
 */
using AutoMapper;
using portal.Models;
using portal.DTOs;

namespace portal.Mappings
{
    public abstract class BaseModelProfile<TModel, TDto, TCreateDto, TUpdateDto> : Profile
        where TModel : BaseModel
        where TDto : BaseModelDTO
        where TCreateDto : BaseModelCreateDTO
        where TUpdateDto : BaseModelUpdateDTO
    {
        /// <summary>
        /// The user-time conversion is configured for the model-to-DTO direction. The update map
        /// has no null condition, so a null member in the update DTO is copied like any other
        /// value.
        /// </summary>
        public BaseModelProfile()
        {
            // Base Model -> DTO
            CreateMap<TModel, TDto>()
                .ForMember(dest => dest.CreatedAt, opt => opt.MapFrom(src => AppDateTimeFormatter.ToUserTime(src.CreatedAt)))
                .ForMember(dest => dest.UpdatedAt, opt => opt.MapFrom(src => AppDateTimeFormatter.ToUserTime(src.UpdatedAt)))
                .ReverseMap();

            // Create DTO -> Model
            CreateMap<TCreateDto, TModel>()
                .ForMember(dest => dest.Id, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedAt, opt => opt.Ignore())
                .ForMember(dest => dest.UpdatedAt, opt => opt.Ignore());

            // Update DTO -> Model
            CreateMap<TUpdateDto, TModel>()
                .ForMember(dest => dest.Id, opt => opt.Ignore())
                .ForMember(dest => dest.CreatedAt, opt => opt.Ignore())
                .ForMember(dest => dest.UpdatedAt, opt => opt.Ignore());
        }
    }

    public abstract class BaseModelWithOnlyIdProfile<TModel, TDto, TCreateDto, TUpdateDto> : Profile
        where TModel : BaseModelWithOnlyId       // only has long Id
        where TDto : BaseModelWithOnlyIdDTO       // only has long Id
        where TCreateDto : BaseModelWithOnlyIdCreateDTO
        where TUpdateDto : BaseModelWithOnlyIdUpdateDTO
    {
        /// <summary>
        /// The Id-only update map checks each member: a null source member skips assignment and
        /// keeps the model's value. A non-nullable value-type member is never null and is always
        /// copied.
        /// </summary>
        public BaseModelWithOnlyIdProfile()
        {
            // Base Model -> DTO (straight copy of Id)
            CreateMap<TModel, TDto>().ReverseMap();

            // Create DTO -> Model
            CreateMap<TCreateDto, TModel>()
                .ForMember(dest => dest.Id, opt => opt.Ignore()); // ignore id, DB generates it

            // Update DTO -> Model
            CreateMap<TUpdateDto, TModel>()
                .ForMember(dest => dest.Id, opt => opt.Ignore())  // don't overwrite Id
                .ForAllMembers(
                    opt => opt.Condition((src, dest, srcMember) => srcMember != null)
                );
        }
    }
}
