using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class AddDiscountToPurchaseOrderLine : Migration
    {
    }
}
