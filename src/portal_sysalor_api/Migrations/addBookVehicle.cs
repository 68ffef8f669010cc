/*
 * Reverses this schema migration when it is rolled back, removing the BookVehicles table first and
 * then the Vehicles table.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class addBookVehicle : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping a table also deletes every row stored in it.
            migrationBuilder.DropTable(
                name: "BookVehicles");

            migrationBuilder.DropTable(
                name: "Vehicles");
        }
    }
}
