using portal.DTOs;
using portal.Models;

namespace portal.Mappings
{
    public class AssetProfile : BaseModelProfile<Asset, AssetDTO, AssetCreateDTO, AssetUpdateDTO>
    {
        public AssetProfile()
        {
            CreateMap<Asset, AssetDTO>()
                .ForMember(dest => dest.CreatedAt, opt => opt.MapFrom(src => AppDateTimeFormatter.ToUserTime(src.CreatedAt)))
                .ForMember(dest => dest.UpdatedAt, opt => opt.MapFrom(src => AppDateTimeFormatter.ToUserTime(src.UpdatedAt)))
                .ForMember(dest => dest.AssetCategoryName, opt => opt.MapFrom(src => src.AssetCategory == null ? null : src.AssetCategory.Name))
                .ForMember(dest => dest.MeetingRooms, opt => opt.MapFrom(src => src.MeetingRoomAssets));

            CreateMap<MeetingRoomAsset, MeetingRoomAssetDTO>()
                .ForMember(dest => dest.MeetingRoomName, opt => opt.MapFrom(src => src.MeetingRoom.Name))
                .ForMember(dest => dest.AssetName, opt => opt.MapFrom(src => src.Asset.Name));

            CreateMap<AssetCreateDTO, Asset>()
                .ForMember(dest => dest.Id, opt => opt.Ignore())
                .ForMember(dest => dest.Sku, opt => opt.Ignore());

            // Null fields are skipped, so a partial update keeps the rest.
            CreateMap<AssetUpdateDTO, Asset>()
                .ForAllMembers(opt => opt.Condition((src, dest, srcMember) => srcMember != null));
        }
    }
}
