/*
 * Changes the ApprovalDestinationId link from BookVehicles to MinimalApprovals from one-to-one to
 * many-to-one, and Down reverses it. Each direction drops the foreign key, then the index, then
 * recreates the index and re-adds the key, so the constraint is never present without an index on
 * its column.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250918065308_fixBookVehicle3")]
    public partial class fixBookVehicle3 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_BookVehicles_MinimalApprovals_ApprovalDestinationId",
                table: "BookVehicles");

            migrationBuilder.DropIndex(
                name: "IX_BookVehicles_ApprovalDestinationId",
                table: "BookVehicles");

            // Without unique: true, many bookings may now share one approval destination, for
            // example two rows both holding 5.
            migrationBuilder.CreateIndex(
                name: "IX_BookVehicles_ApprovalDestinationId",
                table: "BookVehicles",
                column: "ApprovalDestinationId");

            // No onDelete is given, so EF Core's AddForeignKey default of NoAction applies instead
            // of the earlier Restrict.
            migrationBuilder.AddForeignKey(
                name: "FK_BookVehicles_MinimalApprovals_ApprovalDestinationId",
                table: "BookVehicles",
                column: "ApprovalDestinationId",
                principalTable: "MinimalApprovals",
                principalColumn: "Id");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_BookVehicles_MinimalApprovals_ApprovalDestinationId",
                table: "BookVehicles");

            migrationBuilder.DropIndex(
                name: "IX_BookVehicles_ApprovalDestinationId",
                table: "BookVehicles");

            // Restoring uniqueness fails if rows already share a value, such as the two rows
            // holding 5 from the example above.
            migrationBuilder.CreateIndex(
                name: "IX_BookVehicles_ApprovalDestinationId",
                table: "BookVehicles",
                column: "ApprovalDestinationId",
                unique: true);

            // Restrict is set explicitly here.
            migrationBuilder.AddForeignKey(
                name: "FK_BookVehicles_MinimalApprovals_ApprovalDestinationId",
                table: "BookVehicles",
                column: "ApprovalDestinationId",
                principalTable: "MinimalApprovals",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
