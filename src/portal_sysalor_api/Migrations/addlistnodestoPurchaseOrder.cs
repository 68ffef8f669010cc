/*
 * An Entity Framework Core migration whose Up step removes the PurchaseOrder and PurchaseOrderItem
 * tables and repoints the WorkflowId foreign key of PurchaseOrderNodes at PurchaseOrderWorkflows.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(portal.Db.ApplicationDbContext))]
    [Migration("20251125062956_add list nodes to PurchaseOrder")]
    public partial class addlistnodestoPurchaseOrder : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The old constraint references PurchaseOrder, so it is dropped before that table.
            migrationBuilder.DropForeignKey(
                name: "FK_PurchaseOrderNodes_PurchaseOrder_WorkflowId",
                table: "PurchaseOrderNodes");

            migrationBuilder.DropTable(
                name: "PurchaseOrderItem");

            migrationBuilder.DropTable(
                name: "PurchaseOrder");

            // Existing WorkflowId values must match PurchaseOrderWorkflows Id values, or adding
            // the constraint fails. Cascade deletes a workflow's nodes with it.
            migrationBuilder.AddForeignKey(
                name: "FK_PurchaseOrderNodes_PurchaseOrderWorkflows_WorkflowId",
                table: "PurchaseOrderNodes",
                column: "WorkflowId",
                principalTable: "PurchaseOrderWorkflows",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
