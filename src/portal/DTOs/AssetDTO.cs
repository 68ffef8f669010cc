/*
 * Data shapes for asset categories and assets. Each has a read shape, a create shape and an update
 * shape, plus a row linking a meeting room to an asset and the criteria for filtering asset
 * listings. Read shapes derive from BaseModelDTO, create shapes from BaseModelCreateDTO, update
 * shapes from BaseModelUpdateDTO and the filter from BaseFilterDTO, so shared members come from
 * those bases.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using portal.Enums;

namespace portal.DTOs;

public class AssetCategoryDTO : BaseModelDTO
{
    /// <summary>
    /// null! only silences the nullable warning; the property stays null until something assigns
    /// it.
    /// </summary>
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
}

public class AssetCategoryCreateDTO : BaseModelCreateDTO
{
    [Required]
    public string Name { get; set; } = null!;
    public string? Description { get; set; }
}

public class AssetCategoryUpdateDTO : BaseModelUpdateDTO
{
    /// <summary>
    /// Both fields are nullable, so either may be left out of an update request.
    /// </summary>
    public string? Name { get; set; }
    public string? Description { get; set; }
}

/// <summary>
/// Besides its own fields, carries the category's id and display name and the meeting rooms it is
/// linked to, as MeetingRoomAssetDTO rows.
/// </summary>
public class AssetDTO : BaseModelDTO
{
    public string Name { get; set; } = null!;
    public string Sku { get; set; } = null!;
    public string? Description { get; set; }
    public AssetStatus Status { get; set; }
    public string? SerialNumber { get; set; }
    public DateTime PurchaseDate { get; set; }
    public decimal PurchasePrice { get; set; }
    
    public int AssetCategoryId { get; set; }
    public string? AssetCategoryName { get; set; }
    public List<MeetingRoomAssetDTO> MeetingRooms { get; set; } = null!;
}

/// <summary>
/// Takes a Prefix rather than a Sku; the read shape's Sku has no field here.
/// </summary>
public class AssetCreateDTO : BaseModelCreateDTO
{
    [Required]
    public string Name { get; set; } = null!;

    [Required]
    public string Prefix { get; set; } = null!;
    public string? Description { get; set; }
    /// <summary>
    /// Neither nullable nor marked Required, so an omitted Status binds to the enum's zero value.
    /// </summary>
    public AssetStatus Status { get; set; }
    public string? SerialNumber { get; set; }
    [Required]
    public DateTime PurchaseDate { get; set; }
    [Required]
    public decimal PurchasePrice { get; set; }
    
    [Required]
    public int AssetCategoryId { get; set; }
}

public class AssetUpdateDTO : BaseModelUpdateDTO
{
    /// <summary>
    /// Every property is nullable, so any field may be left out of a request.
    /// </summary>
    public string? Name { get; set; }
    public string? Description { get; set; }
    public AssetStatus? Status { get; set; }
    public string? SerialNumber { get; set; }
    public DateTime? PurchaseDate { get; set; }
    public decimal? PurchasePrice { get; set; }
}

public class MeetingRoomAssetDTO
{
    public int MeetingRoomId { get; set; }
    public string? MeetingRoomName { get; set; }
    public int AssetId { get; set; }
    public string? AssetName { get; set; }    
    
}

/// <summary>
/// Every criterion is nullable; the From/To and Min/Max pairs bound purchase date and price, and
/// MeetingRoomId carries a single room id.
/// </summary>
public class AssetFilterDTO : BaseFilterDTO
{
    public string? Name { get; set; }
    public string? Sku { get; set; }
    public AssetStatus? Status { get; set; }
    public int? AssetCategoryId { get; set; }
    public DateTime? PurchaseDateFrom { get; set; }
    public DateTime? PurchaseDateTo { get; set; }
    public decimal? PurchasePriceMin { get; set; }
    public decimal? PurchasePriceMax { get; set; }
    public int? MeetingRoomId { get; set; }
}
