/*
 * Adds a non-nullable jsonb column, RequiredPermissions, to the WidgetDefinitions table when
 * applied, and Down removes the column again when the migration is rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(portal.Db.ApplicationDbContext))]
    [Migration("20251111035638_WidgetPermission")]
    public partial class WidgetPermission : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The column is non-nullable, so the defaultValue given here fills it in for rows that
            // already exist.
            migrationBuilder.AddColumn<string>(
                name: "RequiredPermissions",
                table: "WidgetDefinitions",
                type: "jsonb",
                nullable: false,
                defaultValue: "");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column discards any permission data stored in it, and reapplying Up
            // only restores the default value.
            migrationBuilder.DropColumn(
                name: "RequiredPermissions",
                table: "WidgetDefinitions");
        }
    }
}
