/*
 * Reverts a schema migration by dropping six advance-request tables in a fixed order.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class FixToAdvanceRequest : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The three line and node tables go before the workflow, settlement and request
            // tables, so any foreign keys they hold to those tables cannot block the later drops.
            migrationBuilder.DropTable(
                name: "AdvanceRequestLines");

            migrationBuilder.DropTable(
                name: "AdvanceRequestWorkflowNodes");

            migrationBuilder.DropTable(
                name: "AdvanceSettlementLines");

            migrationBuilder.DropTable(
                name: "AdvanceRequestWorkflows");

            migrationBuilder.DropTable(
                name: "AdvanceSettlements");

            migrationBuilder.DropTable(
                name: "AdvanceRequests");
        }
    }
}
