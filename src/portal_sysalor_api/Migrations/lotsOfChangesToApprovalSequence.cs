/*
 * Rolls back schema changes on BookVehicles and MinimalApprovals. It removes the
 * DriverVehicleBookings and BookVehicleEmployees tables and the approval destination, approval
 * status, approver and category columns. It then turns DriverVehicleBookingId back into VehicleId
 * and restores earlier column types and defaults. It re-adds DriverId, Guests, IsApprovedId,
 * UserIds and EmployeeId, each with its own index, and the four of them that are keys get foreign
 * keys. The order matters: constraints are dropped before the tables, indexes and columns they
 * depend on, and new foreign keys are added only after their columns and indexes exist.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class lotsOfChangesToApprovalSequence : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys are dropped first, because the tables and columns they point at cannot
            // be removed while a constraint still refers to them.
            migrationBuilder.DropForeignKey(
                name: "FK_BookVehicles_DriverVehicleBookings_DriverVehicleBookingId",
                table: "BookVehicles");

            migrationBuilder.DropForeignKey(
                name: "FK_BookVehicles_MinimalApprovals_ApprovalDestinationId",
                table: "BookVehicles");

            migrationBuilder.DropForeignKey(
                name: "FK_BookVehicles_MinimalApprovals_ApprovalStatusId",
                table: "BookVehicles");

            migrationBuilder.DropForeignKey(
                name: "FK_MinimalApprovals_Employees_ApproverId",
                table: "MinimalApprovals");

            migrationBuilder.DropTable(
                name: "BookVehicleEmployees");

            // DriverVehicleBookings can only go once the BookVehicles foreign key referring to it
            // was dropped above.
            migrationBuilder.DropTable(
                name: "DriverVehicleBookings");

            // These indexes cover columns that are dropped or renamed below. The
            // DriverVehicleBookingId index comes back under the name IX_BookVehicles_VehicleId
            // after the rename.
            migrationBuilder.DropIndex(
                name: "IX_MinimalApprovals_ApproverId",
                table: "MinimalApprovals");

            migrationBuilder.DropIndex(
                name: "IX_BookVehicles_ApprovalDestinationId",
                table: "BookVehicles");

            migrationBuilder.DropIndex(
                name: "IX_BookVehicles_ApprovalStatusId",
                table: "BookVehicles");

            migrationBuilder.DropIndex(
                name: "IX_BookVehicles_DriverVehicleBookingId",
                table: "BookVehicles");

            // Dropping these columns discards their stored values, so rolling back does not keep
            // approval eligibility, approver or category data.
            migrationBuilder.DropColumn(
                name: "ApproverEligibleListIds",
                table: "MinimalApprovals");

            migrationBuilder.DropColumn(
                name: "ApproverId",
                table: "MinimalApprovals");

            migrationBuilder.DropColumn(
                name: "EntityCategory",
                table: "MinimalApprovals");

            migrationBuilder.DropColumn(
                name: "ApprovalDestinationId",
                table: "BookVehicles");

            migrationBuilder.DropColumn(
                name: "ApprovalStatusId",
                table: "BookVehicles");

            migrationBuilder.DropColumn(
                name: "BookVehicleEmployeeIds",
                table: "BookVehicles");

            // A rename keeps each row's stored number. The Vehicles foreign key added later needs
            // every value to match an existing Vehicles.Id, or creating the constraint fails.
            migrationBuilder.RenameColumn(
                name: "DriverVehicleBookingId",
                table: "BookVehicles",
                newName: "VehicleId");

            // Existing rows get 0 here. If any rows exist, the Employees foreign key added at the
            // end needs an Employees row with Id 0.
            migrationBuilder.AddColumn<int>(
                name: "EmployeeId",
                table: "MinimalApprovals",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Changing text to integer only works for values the database can read as whole
            // numbers, such as "3".
            migrationBuilder.AlterColumn<int>(
                name: "Type",
                table: "BookVehicles",
                type: "integer",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "text");

            // In PostgreSQL, casting numeric to integer rounds, so a stored 123.6 kilometers
            // becomes 124. The same applies to EndKilometers below.
            migrationBuilder.AlterColumn<int>(
                name: "StartKilometers",
                table: "BookVehicles",
                type: "integer",
                nullable: true,
                oldClrType: typeof(decimal),
                oldType: "numeric",
                oldNullable: true);

            // The column stays nullable but loses its default of false, so inserts that omit it
            // store null.
            migrationBuilder.AlterColumn<bool>(
                name: "IsReturnedWithoutPassenger",
                table: "BookVehicles",
                type: "boolean",
                nullable: true,
                oldClrType: typeof(bool),
                oldType: "boolean",
                oldNullable: true,
                oldDefaultValue: false);

            migrationBuilder.AlterColumn<int>(
                name: "EndKilometers",
                table: "BookVehicles",
                type: "integer",
                nullable: true,
                oldClrType: typeof(decimal),
                oldType: "numeric",
                oldNullable: true);

            // The non-null column gives existing rows 0, which the Restrict foreign key to
            // Employees must then be able to match.
            migrationBuilder.AddColumn<int>(
                name: "DriverId",
                table: "BookVehicles",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "Guests",
                table: "BookVehicles",
                type: "text",
                nullable: false,
                defaultValue: "");

            // This column is nullable, so existing rows get null, which the foreign key to
            // MinimalApprovals accepts without a match.
            migrationBuilder.AddColumn<long>(
                name: "IsApprovedId",
                table: "BookVehicles",
                type: "bigint",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "UserIds",
                table: "BookVehicles",
                type: "text",
                nullable: false,
                defaultValue: "");

            // Each index is created before the foreign key on the same column.
            migrationBuilder.CreateIndex(
                name: "IX_MinimalApprovals_EmployeeId",
                table: "MinimalApprovals",
                column: "EmployeeId");

            migrationBuilder.CreateIndex(
                name: "IX_BookVehicles_DriverId",
                table: "BookVehicles",
                column: "DriverId");

            migrationBuilder.CreateIndex(
                name: "IX_BookVehicles_IsApprovedId",
                table: "BookVehicles",
                column: "IsApprovedId");

            migrationBuilder.CreateIndex(
                name: "IX_BookVehicles_VehicleId",
                table: "BookVehicles",
                column: "VehicleId");

            // Restrict means an Employees row still named as a booking's driver cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_BookVehicles_Employees_DriverId",
                table: "BookVehicles",
                column: "DriverId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // With NoAction, deleting a referenced MinimalApprovals row is refused while bookings
            // still point to it.
            migrationBuilder.AddForeignKey(
                name: "FK_BookVehicles_MinimalApprovals_IsApprovedId",
                table: "BookVehicles",
                column: "IsApprovedId",
                principalTable: "MinimalApprovals",
                principalColumn: "Id",
                onDelete: ReferentialAction.NoAction);

            // Cascade means deleting a vehicle also deletes every BookVehicles row that references
            // it.
            migrationBuilder.AddForeignKey(
                name: "FK_BookVehicles_Vehicles_VehicleId",
                table: "BookVehicles",
                column: "VehicleId",
                principalTable: "Vehicles",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Restrict means an employee still linked to an approval row cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_MinimalApprovals_Employees_EmployeeId",
                table: "MinimalApprovals",
                column: "EmployeeId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
