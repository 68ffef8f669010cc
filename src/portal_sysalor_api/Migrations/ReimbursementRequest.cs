/*
 * Reverts this migration's schema by dropping four reimbursement request tables in a fixed
 * sequence, ending with ReimbursementRequests itself.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class ReimbursementRequest : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Lines and workflow nodes are removed before the workflow and request tables.
            migrationBuilder.DropTable(
                name: "ReimbursementRequestLines");

            migrationBuilder.DropTable(
                name: "ReimbursementRequestWorkflowNodes");

            migrationBuilder.DropTable(
                name: "ReimbursementRequestWorkflows");

            // DropTable discards the table's rows as well as its structure.
            migrationBuilder.DropTable(
                name: "ReimbursementRequests");
        }
    }
}
