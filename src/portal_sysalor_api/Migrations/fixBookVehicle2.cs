/*
 * EF Core migration for the BookVehicles table. Up makes ApprovalDestinationId nullable, makes its
 * index unique, and links it to MinimalApprovals with a Restrict delete rule. Down restores a
 * required column, a non-unique index and a Cascade delete rule. Both directions follow the same
 * order: drop the foreign key, drop the index, alter the column, then rebuild the index and the
 * key.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250918064852_fixBookVehicle2")]
    public partial class fixBookVehicle2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The foreign key and index both depend on ApprovalDestinationId, so they are removed
            // before the column is altered and recreated afterwards.
            migrationBuilder.DropForeignKey(
                name: "FK_BookVehicles_MinimalApprovals_ApprovalDestinationId",
                table: "BookVehicles");

            migrationBuilder.DropIndex(
                name: "IX_BookVehicles_ApprovalDestinationId",
                table: "BookVehicles");

            // Only nullability changes, from required to optional. The CLR type stays long and the
            // store type stays bigint.
            migrationBuilder.AlterColumn<long>(
                name: "ApprovalDestinationId",
                table: "BookVehicles",
                type: "bigint",
                nullable: true,
                oldClrType: typeof(long),
                oldType: "bigint");

            // Recreated as unique, so no two bookings may point at the same MinimalApprovals row.
            migrationBuilder.CreateIndex(
                name: "IX_BookVehicles_ApprovalDestinationId",
                table: "BookVehicles",
                column: "ApprovalDestinationId",
                unique: true);

            // Restrict makes deleting a MinimalApprovals row fail while a booking still references
            // it.
            migrationBuilder.AddForeignKey(
                name: "FK_BookVehicles_MinimalApprovals_ApprovalDestinationId",
                table: "BookVehicles",
                column: "ApprovalDestinationId",
                principalTable: "MinimalApprovals",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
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

            // Making the column required again uses 0L as the default value for the column.
            migrationBuilder.AlterColumn<long>(
                name: "ApprovalDestinationId",
                table: "BookVehicles",
                type: "bigint",
                nullable: false,
                defaultValue: 0L,
                oldClrType: typeof(long),
                oldType: "bigint",
                oldNullable: true);

            // The index returns to its earlier non-unique form.
            migrationBuilder.CreateIndex(
                name: "IX_BookVehicles_ApprovalDestinationId",
                table: "BookVehicles",
                column: "ApprovalDestinationId");

            // Cascade means deleting a MinimalApprovals row also deletes the bookings that
            // reference it.
            migrationBuilder.AddForeignKey(
                name: "FK_BookVehicles_MinimalApprovals_ApprovalDestinationId",
                table: "BookVehicles",
                column: "ApprovalDestinationId",
                principalTable: "MinimalApprovals",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
