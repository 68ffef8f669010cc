using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

namespace portal_sysalor_api.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250910100624_addParticipantIds2")]
    public partial class addParticipantIds2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_BookMeetingRoomParticipants_Employees_RegistrantUserId",
                table: "BookMeetingRoomParticipants");

            migrationBuilder.RenameColumn(
                name: "RegistrantUserId",
                table: "BookMeetingRoomParticipants",
                newName: "EmployeeId");

            migrationBuilder.RenameIndex(
                name: "IX_BookMeetingRoomParticipants_RegistrantUserId",
                table: "BookMeetingRoomParticipants",
                newName: "IX_BookMeetingRoomParticipants_EmployeeId");

            migrationBuilder.RenameIndex(
                name: "IX_BookMeetingRoomParticipants_BookMeetingRoomId_RegistrantUse~",
                table: "BookMeetingRoomParticipants",
                newName: "IX_BookMeetingRoomParticipants_BookMeetingRoomId_EmployeeId");

            migrationBuilder.AddForeignKey(
                name: "FK_BookMeetingRoomParticipants_Employees_EmployeeId",
                table: "BookMeetingRoomParticipants",
                column: "EmployeeId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropForeignKey(
                name: "FK_BookMeetingRoomParticipants_Employees_EmployeeId",
                table: "BookMeetingRoomParticipants");

            migrationBuilder.RenameColumn(
                name: "EmployeeId",
                table: "BookMeetingRoomParticipants",
                newName: "RegistrantUserId");

            migrationBuilder.RenameIndex(
                name: "IX_BookMeetingRoomParticipants_EmployeeId",
                table: "BookMeetingRoomParticipants",
                newName: "IX_BookMeetingRoomParticipants_RegistrantUserId");

            migrationBuilder.RenameIndex(
                name: "IX_BookMeetingRoomParticipants_BookMeetingRoomId_EmployeeId",
                table: "BookMeetingRoomParticipants",
                newName: "IX_BookMeetingRoomParticipants_BookMeetingRoomId_RegistrantUse~");

            migrationBuilder.AddForeignKey(
                name: "FK_BookMeetingRoomParticipants_Employees_RegistrantUserId",
                table: "BookMeetingRoomParticipants",
                column: "RegistrantUserId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }
    }
}
