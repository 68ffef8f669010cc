/*
 * Entity for the WidgetConfiguations table, storing one user's dashboard layout as four nullable
 * widget slots keyed by an integer Id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using portal.Enums;

namespace portal.Models;

[Table(name: "WidgetConfiguations")]
public class WidgetConfiguation
{
    [Key]
    public int Id { get; set; }
    public string UserId { get; set; }
    public WidgetType? type1 { get; set; }
    public WidgetType? type2 { get; set; }
    public WidgetType? type3 { get; set; }
    public WidgetType? type4 { get; set; }
}
