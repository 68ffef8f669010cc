using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251103034432_Add_WorkflowId_To_ARWNodes")]
    public partial class Add_WorkflowId_To_ARWNodes : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Fails if any node's WorkflowId has no matching workflow; afterwards, deleting a
            // workflow deletes its nodes.
            migrationBuilder.AddForeignKey(
                name: "FK_ARWNodes_ARW_WorkflowId",
                table: "AdvanceRequestWorkflowNodes",
                column: "WorkflowId",
                principalTable: "AdvanceRequestWorkflows",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropped first so the cascading key on WorkflowId is restored below under its earlier
            // name rather than beside this one.
            migrationBuilder.DropForeignKey(
                name: "FK_ARWNodes_ARW_WorkflowId",
                table: "AdvanceRequestWorkflowNodes");

            // Nullable, so existing nodes get null and the column can be added to a filled table.
            migrationBuilder.AddColumn<int>(
                name: "AdvanceRequestWorkflowId",
                table: "AdvanceRequestWorkflowNodes",
                type: "integer",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_AdvanceRequestWorkflowNodes_AdvanceRequestWorkflowId",
                table: "AdvanceRequestWorkflowNodes",
                column: "AdvanceRequestWorkflowId");

            // No onDelete is given, so deleting a workflow does not cascade through this column.
            migrationBuilder.AddForeignKey(
                name: "FK_AdvanceRequestWorkflowNodes_AdvanceRequestWorkflows_Advance~",
                table: "AdvanceRequestWorkflowNodes",
                column: "AdvanceRequestWorkflowId",
                principalTable: "AdvanceRequestWorkflows",
                principalColumn: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_AdvanceRequestWorkflowNodes_AdvanceRequestWorkflows_Workflo~",
                table: "AdvanceRequestWorkflowNodes",
                column: "WorkflowId",
                principalTable: "AdvanceRequestWorkflows",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
