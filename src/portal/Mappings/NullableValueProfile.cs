using AutoMapper;
using portal.Enums;

namespace portal.Mappings
{
    /// <summary>
    /// The update maps skip null source members, but AutoMapper hands their conditions a null
    /// int?, bool?, DateTime? or enum? already turned into the destination's default (0, false,
    /// 0001-01-01). These maps keep the destination's value for a null instead, so a partial update
    /// leaves the omitted fields as they were.
    /// </summary>
    public class NullableValueProfile : Profile
    {
        public NullableValueProfile()
        {
            KeepWhenNull<int>();
            KeepWhenNull<long>();
            KeepWhenNull<decimal>();
            KeepWhenNull<double>();
            KeepWhenNull<bool>();
            KeepWhenNull<DateTime>();
            KeepWhenNull<DateTimeOffset>();
            KeepWhenNull<VehicleStatus>();
            KeepWhenNull<AssetStatus>();
            KeepWhenNull<BookVehicleType>();
        }

        private void KeepWhenNull<T>() where T : struct =>
            CreateMap<T?, T>().ConvertUsing((source, destination) => source ?? destination);
    }
}
