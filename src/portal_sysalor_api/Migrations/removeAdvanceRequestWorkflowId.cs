using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using portal.Db;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251103012932_removeAdvanceRequestWorkflowId")]
    public partial class removeAdvanceRequestWorkflowId : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            
        }
        /// <summary>
        /// Up makes no changes, so this Down only alters the schema; reapplying Up will not undo
        /// it.
        /// </summary>
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Stored completion values are lost here.
            migrationBuilder.DropColumn(
                name: "IsCompleted",
                table: "Survey_Survey_Employees");

            // Existing rows get 0, and the foreign key added below needs each value to match an
            // Employees Id.
            migrationBuilder.AddColumn<int>(
                name: "ApproverId",
                table: "GeneralProposalWorkflows",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.CreateIndex(
                name: "IX_GeneralProposalWorkflows_ApproverId",
                table: "GeneralProposalWorkflows",
                column: "ApproverId");

            // Deleting an employee also deletes their proposal workflows.
            migrationBuilder.AddForeignKey(
                name: "FK_GeneralProposalWorkflows_Employees_ApproverId",
                table: "GeneralProposalWorkflows",
                column: "ApproverId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
