namespace portal.DTOs;

public class BaseModelDTO
{
    public int Id { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime UpdatedAt { get; set; }
}

public class BaseModelCreateDTO
{
}

public class BaseModelUpdateDTO
{
}

public class BaseModelWithOnlyIdDTO
{
    public long Id { get; set; }
}

public class BaseModelWithOnlyIdCreateDTO
{
}

public class BaseModelWithOnlyIdUpdateDTO
{
}

/// <summary>
/// Common base of the two filter shapes: page-numbered and offset.
/// </summary>
public class FilterDTO
{
}

/// <summary>
/// Page-numbered filter; every other field of a subclass narrows by the field of the read DTO
/// with the same name (see GenericQueryExtensions).
/// </summary>
public class BaseFilterDTO : FilterDTO
{
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 20;
    public string? SortBy { get; set; }
    public bool SortDesc { get; set; }
    public DateTime? CreatedFrom { get; set; }
    public DateTime? CreatedTo { get; set; }
    public DateTime? UpdatedFrom { get; set; }
    public DateTime? UpdatedTo { get; set; }
}

/// <summary>
/// Offset filter for entities keyed by Id alone.
/// </summary>
public class BaseFilterWithOnlyIdDTO : FilterDTO
{
    public int? Skip { get; set; }
    public int? Take { get; set; }
}

public class PagedResponse<T>
{
    public List<T> Data { get; set; } = new();
    public PaginationMeta Meta { get; set; } = new();
}

public class PaginationMeta
{
    public int TotalCount { get; set; }
    public int PageSize { get; set; }
    public int CurrentPage { get; set; }
    public int TotalPages { get; set; }
}
