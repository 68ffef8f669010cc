/*
 * Reshapes the meeting-room booking schema in PostgreSQL. It first drops the foreign keys, primary
 * keys and indexes that name the old tables, then renames three tables and several columns. It
 * drops, adds and alters columns for recurrence rules, participants and bookings. Last, it
 * re-creates keys, indexes and foreign keys under the new table names. The order matters:
 * constraints that reference a primary key must go before that key is dropped, and the new foreign
 * keys need the re-added primary keys to exist.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250909043613_BookMeetingRoom")]
    public partial class BookMeetingRoom : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Re-created near the end under the new table name, with Restrict on delete.
            migrationBuilder.DropForeignKey(
                name: "FK_BookMeetingRoom_MeetingRoom_RoomId",
                table: "BookMeetingRoom");

            // The recurrence rule's Id is both its key and a reference to the booking's Id. This
            // constraint depends on PK_BookMeetingRoom, so it must be dropped before that key at
            // the PK_BookMeetingRoom drop below.
            migrationBuilder.DropForeignKey(
                name: "FK_RecurrenceRuleMeetingRoom_BookMeetingRoom_Id",
                table: "RecurrenceRuleMeetingRoom");

            // The participants' key to the booking references PK_BookMeetingRoom too.
            migrationBuilder.DropForeignKey(
                name: "FK_BookMeetingRoomParticipant_BookMeetingRoom_BookMeetingRoomId",
                table: "BookMeetingRoomParticipant");

            // Dropped so the key can be re-added after the rename with a name that matches the new
            // table.
            migrationBuilder.DropPrimaryKey(
                name: "PK_RecurrenceRuleMeetingRoom",
                table: "RecurrenceRuleMeetingRoom");

            // The unique index created later leads with BookMeetingRoomId, so it can still serve
            // lookups by booking.
            migrationBuilder.DropIndex(
                name: "IX_BookMeetingRoomParticipant_BookMeetingRoomId",
                table: "BookMeetingRoomParticipant");

            migrationBuilder.DropPrimaryKey(
                name: "PK_BookMeetingRoomParticipant",
                table: "BookMeetingRoomParticipant");

            // Succeeds only because every foreign key pointing at this key was dropped above.
            migrationBuilder.DropPrimaryKey(
                name: "PK_BookMeetingRoom",
                table: "BookMeetingRoom");

            // Replaced later by the composite index on RoomId, StartUtc and EndUtc.
            migrationBuilder.DropIndex(
                name: "IX_BookMeetingRoom_RoomId",
                table: "BookMeetingRoom");

            // Dropping a column discards its stored values, and nothing in this migration copies
            // them elsewhere.
            migrationBuilder.DropColumn(
                name: "Schedules",
                table: "RecurrenceRuleMeetingRoom");

            migrationBuilder.DropColumn(
                name: "UserName",
                table: "BookMeetingRoomParticipant");

            migrationBuilder.DropColumn(
                name: "StartMeetingDate",
                table: "BookMeetingRoom");

            migrationBuilder.DropColumn(
                name: "RegistrantUserName",
                table: "BookMeetingRoom");

            migrationBuilder.DropColumn(
                name: "TargetUser",
                table: "BookMeetingRoom");

            // The RegistrantUserId column indexed later on this table is not added here, so it
            // must already exist on it.
            migrationBuilder.DropColumn(
                name: "UserId",
                table: "BookMeetingRoom");

            migrationBuilder.DropColumn(
                name: "UserName",
                table: "BookMeetingRoom");

            // A PostgreSQL table rename keeps all rows, so only the constraint and index names
            // need rebuilding.
            migrationBuilder.RenameTable(
                name: "RecurrenceRuleMeetingRoom",
                newName: "recurrence_rule_meeting_rooms");

            migrationBuilder.RenameTable(
                name: "BookMeetingRoomParticipant",
                newName: "BookMeetingRoomParticipants");

            migrationBuilder.RenameTable(
                name: "BookMeetingRoom",
                newName: "BookMeetingRooms");

            // Renaming keeps existing values, unlike a drop-and-add pair.
            migrationBuilder.RenameColumn(
                name: "Type",
                table: "recurrence_rule_meeting_rooms",
                newName: "Frequency");

            // Existing participant ids keep their values. The foreign key to Employees added later
            // fails if any of them has no matching Employees.Id.
            migrationBuilder.RenameColumn(
                name: "UserId",
                table: "BookMeetingRoomParticipants",
                newName: "RegistrantUserId");

            // The rename converts nothing, so stored times keep whatever zone they were written
            // in.
            migrationBuilder.RenameColumn(
                name: "StartMeetingTime",
                table: "BookMeetingRooms",
                newName: "StartUtc");

            migrationBuilder.RenameColumn(
                name: "EndMeetingTime",
                table: "BookMeetingRooms",
                newName: "EndUtc");

            // Adds a database default of 1 for inserts that omit Interval. Existing rows are
            // already non-null and stay as they are.
            migrationBuilder.AlterColumn<int>(
                name: "Interval",
                table: "recurrence_rule_meeting_rooms",
                type: "integer",
                nullable: false,
                defaultValue: 1,
                oldClrType: typeof(int),
                oldType: "integer");

            // ByDay maps from int[] while ByMonth and BySetPos map from List<int>, but all three
            // become PostgreSQL integer[]. Existing rules get NULL.
            migrationBuilder.AddColumn<int[]>(
                name: "ByDay",
                table: "recurrence_rule_meeting_rooms",
                type: "integer[]",
                nullable: true);

            migrationBuilder.AddColumn<List<int>>(
                name: "ByMonth",
                table: "recurrence_rule_meeting_rooms",
                type: "integer[]",
                nullable: true);

            migrationBuilder.AddColumn<List<int>>(
                name: "BySetPos",
                table: "recurrence_rule_meeting_rooms",
                type: "integer[]",
                nullable: true);

            // Nullable, so existing rules get no end. It is indexed below for range filters.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "Until",
                table: "recurrence_rule_meeting_rooms",
                type: "timestamp with time zone",
                nullable: true);

            // Being non-null, the default of 1 fills every existing rule when the column is added.
            migrationBuilder.AddColumn<int>(
                name: "WeekStart",
                table: "recurrence_rule_meeting_rooms",
                type: "integer",
                nullable: false,
                defaultValue: 1);

            // Changes an integer column to text. PostgreSQL converts existing numbers to their
            // digits, so a stored 2 becomes the text '2'.
            migrationBuilder.AlterColumn<string>(
                name: "Status",
                table: "BookMeetingRoomParticipants",
                type: "text",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            // Adds a default of false for inserts that omit IsPresent.
            migrationBuilder.AlterColumn<bool>(
                name: "IsPresent",
                table: "BookMeetingRoomParticipants",
                type: "boolean",
                nullable: false,
                defaultValue: false,
                oldClrType: typeof(bool),
                oldType: "boolean");

            // Only the nullability changes, from required to optional. The length stays at 500.
            migrationBuilder.AlterColumn<string>(
                name: "RegistrationDetails",
                table: "BookMeetingRooms",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "character varying(500)",
                oldMaxLength: 500);

            // Widened from 500 to 1000 characters, which keeps all existing text.
            migrationBuilder.AlterColumn<string>(
                name: "Note",
                table: "BookMeetingRooms",
                type: "character varying(1000)",
                maxLength: 1000,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "character varying(500)",
                oldMaxLength: 500,
                oldNullable: true);

            // Widened from 250 to 500 characters.
            migrationBuilder.AlterColumn<string>(
                name: "CancellationReason",
                table: "BookMeetingRooms",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "character varying(250)",
                oldMaxLength: 250,
                oldNullable: true);

            // These new nullable columns are NULL on every existing booking.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "CancelledAt",
                table: "BookMeetingRooms",
                type: "timestamp with time zone",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "CancelledById",
                table: "BookMeetingRooms",
                type: "integer",
                nullable: true);

            // A second room reference beside RoomId. Its foreign key below sets no delete rule.
            migrationBuilder.AddColumn<int>(
                name: "MeetingRoomId",
                table: "BookMeetingRooms",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "MinuteTakerId",
                table: "BookMeetingRooms",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "OrganizerId",
                table: "BookMeetingRooms",
                type: "integer",
                nullable: true);

            // rowVersion marks this column as a concurrency token for EF Core. Existing rows are
            // filled from the default.
            migrationBuilder.AddColumn<byte[]>(
                name: "RowVersion",
                table: "BookMeetingRooms",
                type: "bytea",
                rowVersion: true,
                nullable: false,
                defaultValue: new byte[0]);

            // Existing bookings, and inserts that omit the column, get this IANA zone id.
            migrationBuilder.AddColumn<string>(
                name: "Timezone",
                table: "BookMeetingRooms",
                type: "character varying(100)",
                maxLength: 100,
                nullable: false,
                defaultValue: "Asia/Ho_Chi_Minh");

            // Keys are re-added only after the renames, and before the foreign keys that reference
            // them.
            migrationBuilder.AddPrimaryKey(
                name: "PK_recurrence_rule_meeting_rooms",
                table: "recurrence_rule_meeting_rooms",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_BookMeetingRoomParticipants",
                table: "BookMeetingRoomParticipants",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_BookMeetingRooms",
                table: "BookMeetingRooms",
                column: "Id");

            // Supports filtering rules by end date.
            migrationBuilder.CreateIndex(
                name: "IX_recurrence_rule_meeting_rooms_Until",
                table: "recurrence_rule_meeting_rooms",
                column: "Until");

            // Allows one participant row per booking and registrant, so creation fails if
            // duplicates already exist. The name is cut to PostgreSQL's 63-character identifier
            // limit, with ~ marking the cut.
            migrationBuilder.CreateIndex(
                name: "IX_BookMeetingRoomParticipants_BookMeetingRoomId_RegistrantUse~",
                table: "BookMeetingRoomParticipants",
                columns: new[] { "BookMeetingRoomId", "RegistrantUserId" },
                unique: true);

            // Lets deletes on Employees check the Restrict rule below without scanning the table.
            migrationBuilder.CreateIndex(
                name: "IX_BookMeetingRoomParticipants_RegistrantUserId",
                table: "BookMeetingRoomParticipants",
                column: "RegistrantUserId");

            migrationBuilder.CreateIndex(
                name: "IX_BookMeetingRooms_CancelledById",
                table: "BookMeetingRooms",
                column: "CancelledById");

            migrationBuilder.CreateIndex(
                name: "IX_BookMeetingRooms_MeetingRoomId",
                table: "BookMeetingRooms",
                column: "MeetingRoomId");

            migrationBuilder.CreateIndex(
                name: "IX_BookMeetingRooms_MinuteTakerId",
                table: "BookMeetingRooms",
                column: "MinuteTakerId");

            migrationBuilder.CreateIndex(
                name: "IX_BookMeetingRooms_OrganizerId",
                table: "BookMeetingRooms",
                column: "OrganizerId");

            migrationBuilder.CreateIndex(
                name: "IX_BookMeetingRooms_RegistrantUserId",
                table: "BookMeetingRooms",
                column: "RegistrantUserId");

            // With RoomId leading, queries for one room can filter by start and end time, for
            // example to find overlapping bookings.
            migrationBuilder.CreateIndex(
                name: "IX_BookMeetingRooms_RoomId_StartUtc_EndUtc",
                table: "BookMeetingRooms",
                columns: new[] { "RoomId", "StartUtc", "EndUtc" });

            migrationBuilder.CreateIndex(
                name: "IX_BookMeetingRooms_Status",
                table: "BookMeetingRooms",
                column: "Status");

            // Deleting a booking deletes its participants.
            migrationBuilder.AddForeignKey(
                name: "FK_BookMeetingRoomParticipants_BookMeetingRooms_BookMeetingRoo~",
                table: "BookMeetingRoomParticipants",
                column: "BookMeetingRoomId",
                principalTable: "BookMeetingRooms",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Restrict blocks deleting an employee who still has participant rows.
            migrationBuilder.AddForeignKey(
                name: "FK_BookMeetingRoomParticipants_Employees_RegistrantUserId",
                table: "BookMeetingRoomParticipants",
                column: "RegistrantUserId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // SetNull clears this reference when the employee is deleted, and the same holds for
            // the two SetNull keys that follow.
            migrationBuilder.AddForeignKey(
                name: "FK_BookMeetingRooms_Employees_CancelledById",
                table: "BookMeetingRooms",
                column: "CancelledById",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            migrationBuilder.AddForeignKey(
                name: "FK_BookMeetingRooms_Employees_MinuteTakerId",
                table: "BookMeetingRooms",
                column: "MinuteTakerId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            migrationBuilder.AddForeignKey(
                name: "FK_BookMeetingRooms_Employees_OrganizerId",
                table: "BookMeetingRooms",
                column: "OrganizerId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);

            // Restrict blocks deleting an employee who is still the registrant of a booking.
            migrationBuilder.AddForeignKey(
                name: "FK_BookMeetingRooms_Employees_RegistrantUserId",
                table: "BookMeetingRooms",
                column: "RegistrantUserId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // With no onDelete given, AddForeignKey uses NoAction.
            migrationBuilder.AddForeignKey(
                name: "FK_BookMeetingRooms_MeetingRoom_MeetingRoomId",
                table: "BookMeetingRooms",
                column: "MeetingRoomId",
                principalTable: "MeetingRoom",
                principalColumn: "Id");

            // Restrict blocks deleting a meeting room while bookings reference it through RoomId.
            migrationBuilder.AddForeignKey(
                name: "FK_BookMeetingRooms_MeetingRoom_RoomId",
                table: "BookMeetingRooms",
                column: "RoomId",
                principalTable: "MeetingRoom",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Cascade deletes the rule that shares its booking's Id when the booking is deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_recurrence_rule_meeting_rooms_BookMeetingRooms_Id",
                table: "recurrence_rule_meeting_rooms",
                column: "Id",
                principalTable: "BookMeetingRooms",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
