/*
 * Entity Framework Core migration for PostgreSQL. Up removes the foreign key from
 * AdvanceRequestWorkflowNodes to AdvanceRequestWorkflows and then creates the WidgetConfiguations
 * table. Down undoes both steps in reverse order, so rolling back restores the earlier schema.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class Dashboard : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The constraint name must match the existing one exactly, or the drop fails; only the
            // constraint goes, and the WorkflowId column remains.
            migrationBuilder.DropForeignKey(
                name: "FK_AdvanceRequestWorkflowNodes_AdvanceRequestWorkflows_Workflo~",
                table: "AdvanceRequestWorkflowNodes");

            // The database fills Id as an identity column by default, and every other column is
            // nullable, so a row needs no values from the caller.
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
            // Dropping the table discards any widget rows stored since Up ran.
            migrationBuilder.DropTable(
                name: "WidgetConfiguations");

            // This restores the constraint with cascade delete, so deleting a workflow removes its
            // nodes; adding it fails if any non-null WorkflowId matches no workflow Id.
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
