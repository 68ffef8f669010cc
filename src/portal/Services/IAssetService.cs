/*
 * Asset CRUD plus an availability check over a UTC time range that can skip one booking.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services {
	public interface IAssetService : IBaseService<Asset, AssetDTO, AssetCreateDTO, AssetUpdateDTO, AssetFilterDTO> {
		Task<bool> IsAvailableAsync(int assetId, DateTimeOffset fromUtc, DateTimeOffset toUtc, int? excludeBookingId = null);
	}
}
