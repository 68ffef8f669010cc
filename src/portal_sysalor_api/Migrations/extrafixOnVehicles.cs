/*
 * An EF Core migration for the ApplicationDbContext that renames one index on the CompanyItems
 * table, dropping CountryId from its name; Down applies the reverse rename so the migration can be
 * rolled back.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250912074429_extrafixOnVehicles")]
    public partial class extrafixOnVehicles : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // RenameIndex changes only the index name, not the columns it covers, and it fails if
            // the old name is not present in the database.
            migrationBuilder.RenameIndex(
                name: "IX_CompanyItems_Plate_CompanyId_CountryId",
                table: "CompanyItems",
                newName: "IX_CompanyItems_Plate_CompanyId");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The old and new names here must exactly mirror those in Up, or a rollback leaves the
            // index under a name that neither direction recognises.
            migrationBuilder.RenameIndex(
                name: "IX_CompanyItems_Plate_CompanyId",
                table: "CompanyItems",
                newName: "IX_CompanyItems_Plate_CompanyId_CountryId");
        }
    }
}
