/*
 * Schema migration that detaches workflow nodes from workflows: Up removes the foreign key, its
 * index and the AdvanceRequestWorkflowId column from AdvanceRequestWorkflowNodes, and Down
 * recreates them in reverse order. Values held in that column are lost on Up and are not restored
 * by Down.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251031094728_FixAR")]
    public partial class FixAR : Migration
    {
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The name, trailing tilde included, must match the constraint name stored in the
            // database, or the drop fails.
            migrationBuilder.DropForeignKey(
                name: "FK_AdvanceRequestWorkflowNodes_AdvanceRequestWorkflows_Advance~",
                table: "AdvanceRequestWorkflowNodes");

            migrationBuilder.DropIndex(
                name: "IX_AdvanceRequestWorkflowNodes_AdvanceRequestWorkflowId",
                table: "AdvanceRequestWorkflowNodes");

            migrationBuilder.DropColumn(
                name: "AdvanceRequestWorkflowId",
                table: "AdvanceRequestWorkflowNodes");
        }

        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Nullable, so the column can be added to a table that already has rows, and every
            // existing node gets null.
            migrationBuilder.AddColumn<int>(
                name: "AdvanceRequestWorkflowId",
                table: "AdvanceRequestWorkflowNodes",
                type: "integer",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AdvanceRequestWorkflowNodes_AdvanceRequestWorkflowId",
                table: "AdvanceRequestWorkflowNodes",
                column: "AdvanceRequestWorkflowId");

            // Added last because it needs both the column and the principal key. NoAction rejects
            // deleting a workflow that nodes still reference.
            migrationBuilder.AddForeignKey(
                name: "FK_AdvanceRequestWorkflowNodes_AdvanceRequestWorkflows_Advance~",
                table: "AdvanceRequestWorkflowNodes",
                column: "AdvanceRequestWorkflowId",
                principalTable: "AdvanceRequestWorkflows",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction,
                onUpdate: ReferentialAction.NoAction);
        }
    }
}
