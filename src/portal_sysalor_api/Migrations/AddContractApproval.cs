/*
 * Undoes this migration by dropping both contract approval tables, deleting all their rows.
 */
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    public partial class AddContractApproval : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Nodes are dropped before workflows, so any reference from nodes to workflows is gone
            // first.
            migrationBuilder.DropTable(
name: "ContractApprovalNodes");

            migrationBuilder.DropTable(
                name: "ContractApprovalWorkflows");
        }
    }
}
