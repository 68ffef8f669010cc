/*
 * Replaces the single required approver column on general proposal workflows with a separate
 * approver table, so a workflow can be linked to any number of employees. Up removes the old
 * foreign key, index and column, then creates the new table with indexed foreign keys to workflows
 * and employees. Down reverses the steps, dropping the new table before restoring the old column,
 * its index and its foreign key.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(portal.Db.ApplicationDbContext))]
    [Migration("20251023035916_RemoveSingleApproverFromGeneralProposalWorkflow")]
    public partial class RemoveSingleApproverFromGeneralProposalWorkflow : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraint is removed first, then its index, then the column both of them are
            // built on.
            migrationBuilder.DropForeignKey(
                name: "FK_GeneralProposalWorkflows_Employees_ApproverId",
                table: "GeneralProposalWorkflows");

            migrationBuilder.DropIndex(
                name: "IX_GeneralProposalWorkflows_ApproverId",
                table: "GeneralProposalWorkflows");

            // Existing ApproverId values go away with the column; Up copies none of them into the
            // new table.
            migrationBuilder.DropColumn(
                name: "ApproverId",
                table: "GeneralProposalWorkflows");

            // Id is a PostgreSQL identity column generated by default, so inserts may omit it or
            // supply their own value.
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
                    // Rows are keyed by their own Id rather than by the workflow and employee
                    // pair, so nothing here stops the same employee from appearing twice for one
                    // workflow.
                    table.PrimaryKey("PK_GeneralProposalWorkflowApprovers", x => x.Id);
                    // Removing a workflow or an employee removes their approver rows.
                    table.ForeignKey(
                        name: "FK_GeneralProposalWorkflowApprovers_GeneralProposalWorkflows_G~",
                        column: x => x.GeneralProposalWorkflowId,
                        principalTable: "GeneralProposalWorkflows",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                    table.ForeignKey(
                        name: "FK_GeneralProposalWorkflowApprovers_Employees_EmployeeId",
                        column: x => x.EmployeeId,
                        principalTable: "Employees",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Each foreign key column gets its own index, for looking up a workflow's approvers or
            // an employee's workflows.
            migrationBuilder.CreateIndex(
                name: "IX_GeneralProposalWorkflowApprovers_GeneralProposalWorkflowId",
                table: "GeneralProposalWorkflowApprovers",
                column: "GeneralProposalWorkflowId");

            migrationBuilder.CreateIndex(
                name: "IX_GeneralProposalWorkflowApprovers_EmployeeId",
                table: "GeneralProposalWorkflowApprovers",
                column: "EmployeeId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Every approver link is lost here; none is written back into the restored column.
            migrationBuilder.DropTable(
                name: "GeneralProposalWorkflowApprovers");

            // Existing workflow rows receive ApproverId 0 when this non-null column is added.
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

            // Deleting an employee cascades to the workflows that name them as approver.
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
