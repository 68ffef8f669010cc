/*
 * Adds to the generic supply contract an availability check over a UTC time range that can leave
 * one booking id out of consideration.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface ISupplyService : IBaseService<Supply, SupplyDTO, SupplyCreateDTO, SupplyUpdateDTO, SupplyFilterDTO>
{
   Task<bool> IsAvailableAsync(int supplyId, DateTimeOffset fromUtc, DateTimeOffset toUtc, int? excludeBookingId = null);
}
