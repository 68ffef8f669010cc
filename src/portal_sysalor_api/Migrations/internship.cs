/*
 * Rolls back the internship migration by dropping the InternshipInfo table and then the
 * IX_Tag_Name index when the schema is downgraded.
 */
#nullable disable

using Microsoft.EntityFrameworkCore.Migrations;

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class internship : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "InternshipInfo");

            // The Tag table itself stays; only its index with this name is removed.
            migrationBuilder.DropIndex(
                name: "IX_Tag_Name",
                table: "Tag");
        }
    }
}
