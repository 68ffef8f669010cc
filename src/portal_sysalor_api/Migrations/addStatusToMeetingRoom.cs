/*
 * An Entity Framework Core migration that replaces the Notes column of MeetingRooms with a
 * required Status text column and adds a nullable MeetingRoomStatus column of up to 50 characters
 * to TblTbbMeetingrooms in the portal_sysalor schema. Down undoes these steps in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(portal.Db.ApplicationDbContext))]
    [Migration("20260110031426_addStatusToMeetingRoom")]
    public partial class addStatusToMeetingRoom : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Dropping Notes deletes its stored values, and Down cannot bring them back.
            migrationBuilder.DropColumn(
                name: "Notes",
                table: "MeetingRooms");

            // Existing rows get an empty string, because a non-null column added to a table that
            // already has rows needs a value for each row.
            migrationBuilder.AddColumn<string>(
                name: "Status",
                table: "MeetingRooms",
                type: "text",
                nullable: false,
                defaultValue: "");

            // Because this column is nullable, existing rows get NULL and no default is needed.
            migrationBuilder.AddColumn<string>(
                name: "MeetingRoomStatus",
                schema: "portal_sysalor",
                table: "TblTbbMeetingrooms",
                type: "character varying(50)",
                maxLength: 50,
                nullable: true);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "MeetingRoomStatus",
                schema: "portal_sysalor",
                table: "TblTbbMeetingrooms");

            migrationBuilder.DropColumn(
                name: "Status",
                table: "MeetingRooms");

            // The Notes column comes back empty and nullable, without the values it had before Up
            // ran.
            migrationBuilder.AddColumn<string>(
                name: "Notes",
                table: "MeetingRooms",
                type: "text",
                nullable: true);
        }
    }
}
