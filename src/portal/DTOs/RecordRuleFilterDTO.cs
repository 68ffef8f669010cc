/*
 * This query filter for record rules makes every criterion nullable, so an unset one binds as null
 * rather than as a default value.
 */
namespace portal.DTOs;

public class RecordRuleFilterDTO : BaseFilterWithOnlyIdDTO
{
    public string? Resource { get; set; }
    public int? PositionId { get; set; }
    public int? GroupId { get; set; }
    public bool? IsGlobal { get; set; }
    public bool? IsActive { get; set; }
    public string? Search { get; set; }
}
