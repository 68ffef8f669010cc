/*
 * Reshapes the approval table on PostgreSQL and links vehicle bookings to it. Up renames the table
 * from MinimalApproval to MinimalApprovals, renames the booking column to IsApprovedId, drops TAT,
 * narrows Entity, stores ApprovalStatus as text and adds three optional text columns. Down
 * reverses each step in mirrored order. Both directions first detach the keys tied to the old
 * names and rebuild them under the new names at the end.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250913020517_minimalApproval")]
    public partial class minimalApproval : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Both foreign keys are dropped before the primary key, because the BookVehicles
            // constraint depends on that key.
            migrationBuilder.DropForeignKey(
                name: "FK_BookVehicles_MinimalApproval_ApprovalId",
                table: "BookVehicles");

            migrationBuilder.DropForeignKey(
                name: "FK_MinimalApproval_Employees_EmployeeId",
                table: "MinimalApproval");

            // The primary key is dropped so it can be recreated at the end under a name that
            // matches the renamed table.
            migrationBuilder.DropPrimaryKey(
                name: "PK_MinimalApproval",
                table: "MinimalApproval");

            // Any TAT values are discarded here, and Down cannot restore them.
            migrationBuilder.DropColumn(
                name: "TAT",
                table: "MinimalApproval");

            // Every step after this one must refer to the table as MinimalApprovals.
            migrationBuilder.RenameTable(
                name: "MinimalApproval",
                newName: "MinimalApprovals");

            // Renaming the column keeps its existing values. The index on it is renamed next so
            // its name follows the column.
            migrationBuilder.RenameColumn(
                name: "ApprovalId",
                table: "BookVehicles",
                newName: "IsApprovedId");

            migrationBuilder.RenameIndex(
                name: "IX_BookVehicles_ApprovalId",
                table: "BookVehicles",
                newName: "IX_BookVehicles_IsApprovedId");

            migrationBuilder.RenameIndex(
                name: "IX_MinimalApproval_EmployeeId",
                table: "MinimalApprovals",
                newName: "IX_MinimalApprovals_EmployeeId");

            // Shrinking text to varchar(100) makes PostgreSQL check existing rows. Any Entity
            // value longer than 100 characters makes the alter fail.
            migrationBuilder.AlterColumn<string>(
                name: "Entity",
                table: "MinimalApprovals",
                type: "character varying(100)",
                maxLength: 100,
                nullable: false,
                oldClrType: typeof(string),
                oldType: "text");

            // Existing integer statuses are turned into their digit strings, so a stored 2 becomes
            // "2" rather than a status name.
            migrationBuilder.AlterColumn<string>(
                name: "ApprovalStatus",
                table: "MinimalApprovals",
                type: "text",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            // The three new columns are nullable, so existing rows receive null and need no
            // default.
            migrationBuilder.AddColumn<string>(
                name: "ApprovalCategory",
                table: "MinimalApprovals",
                type: "character varying(200)",
                maxLength: 200,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ApprovalNote",
                table: "MinimalApprovals",
                type: "character varying(1000)",
                maxLength: 1000,
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "ApprovalReason",
                table: "MinimalApprovals",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true);

            // The key sits on the same Id column and is rebuilt only to take the new table name.
            migrationBuilder.AddPrimaryKey(
                name: "PK_MinimalApprovals",
                table: "MinimalApprovals",
                column: "Id");

            // No onDelete is given, so EF Core uses its default of no action. Deleting an approval
            // that a booking still references is rejected.
            migrationBuilder.AddForeignKey(
                name: "FK_BookVehicles_MinimalApprovals_IsApprovedId",
                table: "BookVehicles",
                column: "IsApprovedId",
                principalTable: "MinimalApprovals",
                principalColumn: "Id");

            // Restrict blocks deleting an employee who still has approval rows. Down returns this
            // to Cascade.
            migrationBuilder.AddForeignKey(
                name: "FK_MinimalApprovals_Employees_EmployeeId",
                table: "MinimalApprovals",
                column: "EmployeeId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down mirrors Up in reverse: it removes constraints first and restores them last,
            // under the original names.
            migrationBuilder.DropForeignKey(
                name: "FK_BookVehicles_MinimalApprovals_IsApprovedId",
                table: "BookVehicles");

            migrationBuilder.DropForeignKey(
                name: "FK_MinimalApprovals_Employees_EmployeeId",
                table: "MinimalApprovals");

            migrationBuilder.DropPrimaryKey(
                name: "PK_MinimalApprovals",
                table: "MinimalApprovals");

            // Dropping these columns loses any category, note or reason written after Up ran.
            migrationBuilder.DropColumn(
                name: "ApprovalCategory",
                table: "MinimalApprovals");

            migrationBuilder.DropColumn(
                name: "ApprovalNote",
                table: "MinimalApprovals");

            migrationBuilder.DropColumn(
                name: "ApprovalReason",
                table: "MinimalApprovals");

            // From here on the table is called MinimalApproval again, which is why the index
            // rename and column alters below use that name.
            migrationBuilder.RenameTable(
                name: "MinimalApprovals",
                newName: "MinimalApproval");

            migrationBuilder.RenameColumn(
                name: "IsApprovedId",
                table: "BookVehicles",
                newName: "ApprovalId");

            migrationBuilder.RenameIndex(
                name: "IX_BookVehicles_IsApprovedId",
                table: "BookVehicles",
                newName: "IX_BookVehicles_ApprovalId");

            migrationBuilder.RenameIndex(
                name: "IX_MinimalApprovals_EmployeeId",
                table: "MinimalApproval",
                newName: "IX_MinimalApproval_EmployeeId");

            migrationBuilder.AlterColumn<string>(
                name: "Entity",
                table: "MinimalApproval",
                type: "text",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "character varying(100)",
                oldMaxLength: 100);

            // This is the reverse of the status conversion in Up.
            migrationBuilder.AlterColumn<int>(
                name: "ApprovalStatus",
                table: "MinimalApproval",
                type: "integer",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "text");

            // TAT comes back as a nullable interval, so every existing row holds null in it.
            migrationBuilder.AddColumn<TimeSpan>(
                name: "TAT",
                table: "MinimalApproval",
                type: "interval",
                nullable: true);

            migrationBuilder.AddPrimaryKey(
                name: "PK_MinimalApproval",
                table: "MinimalApproval",
                column: "Id");

            migrationBuilder.AddForeignKey(
                name: "FK_BookVehicles_MinimalApproval_ApprovalId",
                table: "BookVehicles",
                column: "ApprovalId",
                principalTable: "MinimalApproval",
                principalColumn: "Id");

            // Cascade means deleting an employee also deletes that employee's approval rows.
            migrationBuilder.AddForeignKey(
                name: "FK_MinimalApproval_Employees_EmployeeId",
                table: "MinimalApproval",
                column: "EmployeeId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
