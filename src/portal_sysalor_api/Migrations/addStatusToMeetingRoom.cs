#nullable disable

using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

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
            // Dropping Notes deletes every stored note, and rolling back cannot bring the text
            // back.
            migrationBuilder.DropColumn(
                name: "Notes",
                table: "MeetingRooms");

            // The column is non-nullable, so existing rows need the default value to be added.
            migrationBuilder.AddColumn<string>(
                name: "Status",
                table: "MeetingRooms",
                type: "text",
                nullable: false,
                defaultValue: "");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropColumn(
                name: "Status",
                table: "MeetingRooms");

            // Notes returns nullable so existing rows can have no value; every room's notes come
            // back empty.
            migrationBuilder.AddColumn<string>(
                name: "Notes",
                table: "MeetingRooms",
                type: "text",
                nullable: true);
        }
    }
}
