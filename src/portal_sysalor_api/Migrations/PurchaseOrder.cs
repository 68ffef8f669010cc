/*
 * Rolls the purchase-order schema back by dropping five purchase-order tables and removing the
 * IsCostControlNeeded column from ReimbursementRequestWorkflows.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class PurchaseOrder : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table deletes its rows too, so a rollback loses all purchase-order data.
            // The four related tables are dropped before PurchaseOrder.
            migrationBuilder.DropTable(
                name: "PurchaseOrderItem");

            migrationBuilder.DropTable(
                name: "PurchaseOrderLines");

            migrationBuilder.DropTable(
                name: "PurchaseOrderNodes");

            migrationBuilder.DropTable(
                name: "PurchaseOrderWorkflows");

            migrationBuilder.DropTable(
                name: "PurchaseOrder");

            // Any values stored in this column are lost when the migration is rolled back.
            migrationBuilder.DropColumn(
                name: "IsCostControlNeeded",
                table: "ReimbursementRequestWorkflows");
        }
    }
}
