/*
 * Undoes this migration by dropping the ProjectPreview table, then the ProjectPreviewCategories
 * table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    public partial class AddProjectPreviewAndCategory : Migration
    {
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Rows stored in either table are lost when it is dropped.
            migrationBuilder.DropTable(name: "ProjectPreview");
            migrationBuilder.DropTable(name: "ProjectPreviewCategories");
        }
    }
}
