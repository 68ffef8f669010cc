using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251106090329_Dashboard")]
    public partial class Dashboard : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The trailing "~" is part of the stored name: EF Core cuts identifiers to
            // PostgreSQL's 63-character limit and marks the cut this way. Only the constraint
            // goes; WorkflowId and its values stay.
            migrationBuilder.DropForeignKey(
                name: "FK_AdvanceRequestWorkflowNodes_AdvanceRequestWorkflows_Workflo~",
                table: "AdvanceRequestWorkflowNodes");

            migrationBuilder.CreateTable(
                name: "WidgetConfiguations",
                columns: table => new
                {
                    Id = table.Column<int>(type: "integer", nullable: false)
                        .Annotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn),
                    Name = table.Column<string>(type: "text", nullable: true),
                    WidgetType = table.Column<int>(type: "integer", nullable: true),
                    Settings = table.Column<int>(type: "integer", nullable: true),
                    DataSettings = table.Column<int>(type: "integer", nullable: true),
                    Category = table.Column<int>(type: "integer", nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_WidgetConfiguations", x => x.Id);
                });
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_ARWNodes_ARW_WorkflowId",
                table: "AdvanceRequestWorkflowNodes");

            // Dropping the table removes every stored widget setting; Up recreates it empty.
            migrationBuilder.DropTable(
                name: "WidgetConfiguations");

            // The default of 0 lets a NOT NULL column be added to a table that already has rows.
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

            // Cascade means deleting a workflow deletes its nodes.
            migrationBuilder.AddForeignKey(
                name: "FK_AdvanceRequestWorkflowNodes_AdvanceRequestWorkflows_Workflo~",
                table: "AdvanceRequestWorkflowNodes",
                column: "WorkflowId",
                principalTable: "AdvanceRequestWorkflows",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Every existing ApproverId, including the default 0, must match an Employees Id or
            // this constraint cannot be created. Deleting an employee then deletes their
            // workflows.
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
