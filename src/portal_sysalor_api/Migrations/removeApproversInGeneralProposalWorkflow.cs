/*
 * An Entity Framework Core migration that removes the approvers table linking general proposal
 * workflows to employees. Up drops the table, and Down rebuilds its columns, its identity key, two
 * foreign keys and one index per foreign-key column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251024015658_removeApproversInGeneralProposalWorkflow")]
    public partial class removeApproversInGeneralProposalWorkflow : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // In PostgreSQL, dropping the table also drops its own constraints and indexes, so Up
            // needs no DropForeignKey or DropIndex calls, and every approver row is lost.
            migrationBuilder.DropTable(
                name: "GeneralProposalWorkflowApprovers");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The table comes back empty, with its keys as RemoveSingleApproverFromGeneralProposalWorkflow made it.
            migrationBuilder.CreateTable(
                name: "GeneralProposalWorkflowApprovers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    GeneralProposalWorkflowId = table.Column<int>(type: "integer", nullable: false),
                    EmployeeId = table.Column<int>(type: "integer", nullable: false)
                },
                constraints: table =>
                {
                    // Id is an identity column, so inserts may leave it out. There is no unique
                    // constraint on the workflow and employee pair, so the same employee can be
                    // listed twice.
                    table.PrimaryKey("PK_GeneralProposalWorkflowApprovers", x => x.Id);
                    // Removing a workflow or an employee removes their approver rows.
                    table.ForeignKey(
                        name: "FK_GeneralProposalWorkflowApprovers_GeneralProposalWorkflows_G~",
                        column: x => x.GeneralProposalWorkflowId,
                        principalTable: "GeneralProposalWorkflows",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    // The first key's name ends in ~ because it was shortened to PostgreSQL's
                    // 63-character identifier limit. This name fits whole.
                    table.ForeignKey(
                        name: "FK_GeneralProposalWorkflowApprovers_Employees_EmployeeId",
                        column: x => x.EmployeeId,
                        principalTable: "Employees",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // PostgreSQL does not index foreign-key columns by itself. This index serves lookups
            // by workflow and the cascade deletes from GeneralProposalWorkflows.
            migrationBuilder.CreateIndex(
                name: "IX_GeneralProposalWorkflowApprovers_GeneralProposalWorkflowId",
                table: "GeneralProposalWorkflowApprovers",
                column: "GeneralProposalWorkflowId");

            // Serves the same purpose for cascades from Employees. Both indexes are non-unique.
            migrationBuilder.CreateIndex(
                name: "IX_GeneralProposalWorkflowApprovers_EmployeeId",
                table: "GeneralProposalWorkflowApprovers",
                column: "EmployeeId");
        }
    }
}
