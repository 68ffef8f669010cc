/*
 * Removes the link from VehicleBookings to BookingForms by dropping the foreign key, its index and
 * the BookingFormId column. Down puts all three back in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250918063734_fixBookVehicle")]
    /// <inheritdoc />
    public partial class fixBookVehicle : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key is dropped first because the database will not drop a column or
            // index that a constraint still references.
            migrationBuilder.DropForeignKey(
                name: "FK_VehicleBookings_BookingForms_BookingFormId",
                table: "VehicleBookings");

            // The index on BookingFormId goes before the column so that no index is left pointing
            // at a missing column.
            migrationBuilder.DropIndex(
                name: "IX_VehicleBookings_BookingFormId",
                table: "VehicleBookings");

            // Dropping the column deletes every stored BookingFormId value, so Down cannot bring
            // the old links back.
            migrationBuilder.DropColumn(
                name: "BookingFormId",
                table: "VehicleBookings");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Because the column is non-nullable with a default of 0, every existing row receives
            // BookingFormId 0.
            migrationBuilder.AddColumn<int>(
                name: "BookingFormId",
                table: "VehicleBookings",
                type: "int",
                nullable: false,
                defaultValue: 0);

            // The index is created before the foreign key, which gives joins on BookingFormId an
            // index to use.
            migrationBuilder.CreateIndex(
                name: "IX_VehicleBookings_BookingFormId",
                table: "VehicleBookings",
                column: "BookingFormId");

            // With Cascade, deleting a BookingForms row also deletes the VehicleBookings rows that
            // point at it.
            migrationBuilder.AddForeignKey(
                name: "FK_VehicleBookings_BookingForms_BookingFormId",
                table: "VehicleBookings",
                column: "BookingFormId",
                principalTable: "BookingForms",
                principalColumn: "BookingFormId",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
