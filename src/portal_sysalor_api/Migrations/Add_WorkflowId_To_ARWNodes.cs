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
            // Only this key goes: FixAR's Down brings back the old link column, its index and key,
            // and the Dashboard migration's Down the earlier cascading key on WorkflowId.
            migrationBuilder.DropForeignKey(
                name: "FK_ARWNodes_ARW_WorkflowId",
                table: "AdvanceRequestWorkflowNodes");
        }
    }
}
