using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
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
            // Dropping the table deletes every approver row it holds, and rolling back cannot
            // restore them.
            migrationBuilder.DropTable(
                name: "GeneralProposalWorkflowApprovers");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The table comes back empty, with only these two columns and no key constraints.
            migrationBuilder.CreateTable(
                name: "GeneralProposalWorkflowApprovers",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false),
                    EmployeeId = table.Column<int>(type: "integer", nullable: false)
                });

            // The table must already exist before this index on it can be created.
            migrationBuilder.CreateIndex(
                name: "IX_GeneralProposalWorkflowApprovers_EmployeeId",
                table: "GeneralProposalWorkflowApprovers",
                column: "EmployeeId");
        }
    }
}
