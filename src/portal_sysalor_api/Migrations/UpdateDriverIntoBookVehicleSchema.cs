/*
 * EF Core migration that lets a BookVehicles row name its driver, either as an employee through a
 * nullable DriverId foreign key to Employees or as free text in ExternalDriverName. Up adds both
 * columns, indexes DriverId, then adds the key. Down undoes these steps in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260108020816_UpdateDriverIntoBookVehicleSchema")]
    public partial class UpdateDriverIntoBookVehicleSchema : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so rows already in the table take null and need no default value.
            migrationBuilder.AddColumn<int>(
                name: "DriverId",
                table: "BookVehicles",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ExternalDriverName",
                table: "BookVehicles",
                type: "text",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_BookVehicles_DriverId",
                table: "BookVehicles",
                column: "DriverId");

            // NoAction makes the database reject deleting an employee who is still referenced as a
            // driver, rather than cascading the delete or clearing DriverId.
            migrationBuilder.AddForeignKey(
                name: "FK_BookVehicles_Employees_DriverId",
                table: "BookVehicles",
                column: "DriverId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The key is dropped first because it depends on the DriverId index and column.
            migrationBuilder.DropForeignKey(
                name: "FK_BookVehicles_Employees_DriverId",
                table: "BookVehicles");

            migrationBuilder.DropIndex(
                name: "IX_BookVehicles_DriverId",
                table: "BookVehicles");

            migrationBuilder.DropColumn(
                name: "DriverId",
                table: "BookVehicles");

            migrationBuilder.DropColumn(
                name: "ExternalDriverName",
                table: "BookVehicles");
        }
    }
}
