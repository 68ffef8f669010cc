/*
 * Entity Framework Core migration that adds two optional text columns, ApproveNote and
 * RejectReason, to the BookVehicles table in Up. Down removes the same two columns, so rolling
 * back undoes Up.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20260108024413_AddApproveNoteRejectReasonToBookVehicle")]
    public partial class AddApproveNoteRejectReasonToBookVehicle : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Being nullable lets the column be added to a table that already has rows; those rows
            // get null instead of needing a default value.
            migrationBuilder.AddColumn<string>(
                name: "ApproveNote",
                table: "BookVehicles",
                type: "text",
                nullable: true);

            migrationBuilder.AddColumn<string>(
                name: "RejectReason",
                table: "BookVehicles",
                type: "text",
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Dropping the column also discards any notes already stored in it, so a rollback
            // loses that data.
            migrationBuilder.DropColumn(
                name: "ApproveNote",
                table: "BookVehicles");

            migrationBuilder.DropColumn(
                name: "RejectReason",
                table: "BookVehicles");
        }
    }
}
