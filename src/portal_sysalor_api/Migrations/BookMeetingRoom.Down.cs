/*
 * Rolls the meeting-room booking schema in PostgreSQL back to an earlier shape when Entity
 * Framework Core reverts this migration. Work runs in a fixed order: foreign keys first, then
 * primary keys and indexes, then dropped columns, then table and column renames, type changes and
 * re-added columns, and finally keys, indexes and foreign keys rebuilt under the singular table
 * names. Each later step names tables and columns by what the earlier steps have left, so the
 * order cannot be shuffled.
 */
using System;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class BookMeetingRoom : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Foreign keys go first because the primary keys dropped below are still referenced by
            // them, and PostgreSQL refuses to drop a key that a foreign key depends on. The names,
            // trailing tilde included, must match the database's stored names exactly.
            migrationBuilder.DropForeignKey(
                name: "FK_BookMeetingRoomParticipants_BookMeetingRooms_BookMeetingRoo~",
                table: "BookMeetingRoomParticipants");

            migrationBuilder.DropForeignKey(
                name: "FK_BookMeetingRoomParticipants_Employees_RegistrantUserId",
                table: "BookMeetingRoomParticipants");

            migrationBuilder.DropForeignKey(
                name: "FK_BookMeetingRooms_Employees_CancelledById",
                table: "BookMeetingRooms");

            migrationBuilder.DropForeignKey(
                name: "FK_BookMeetingRooms_Employees_MinuteTakerId",
                table: "BookMeetingRooms");

            migrationBuilder.DropForeignKey(
                name: "FK_BookMeetingRooms_Employees_OrganizerId",
                table: "BookMeetingRooms");

            migrationBuilder.DropForeignKey(
                name: "FK_BookMeetingRooms_Employees_RegistrantUserId",
                table: "BookMeetingRooms");

            migrationBuilder.DropForeignKey(
                name: "FK_BookMeetingRooms_MeetingRoom_MeetingRoomId",
                table: "BookMeetingRooms");

            migrationBuilder.DropForeignKey(
                name: "FK_BookMeetingRooms_MeetingRoom_RoomId",
                table: "BookMeetingRooms");

            // This constraint points at the BookMeetingRooms primary key, so it must be gone
            // before that key is dropped further down.
            migrationBuilder.DropForeignKey(
                name: "FK_recurrence_rule_meeting_rooms_BookMeetingRooms_Id",
                table: "recurrence_rule_meeting_rooms");

            migrationBuilder.DropPrimaryKey(
                name: "PK_recurrence_rule_meeting_rooms",
                table: "recurrence_rule_meeting_rooms");

            migrationBuilder.DropIndex(
                name: "IX_recurrence_rule_meeting_rooms_Until",
                table: "recurrence_rule_meeting_rooms");

            // Safe to drop only because all constraints referencing this key were removed above.
            migrationBuilder.DropPrimaryKey(
                name: "PK_BookMeetingRooms",
                table: "BookMeetingRooms");

            migrationBuilder.DropIndex(
                name: "IX_BookMeetingRooms_CancelledById",
                table: "BookMeetingRooms");

            migrationBuilder.DropIndex(
                name: "IX_BookMeetingRooms_MeetingRoomId",
                table: "BookMeetingRooms");

            migrationBuilder.DropIndex(
                name: "IX_BookMeetingRooms_MinuteTakerId",
                table: "BookMeetingRooms");

            migrationBuilder.DropIndex(
                name: "IX_BookMeetingRooms_OrganizerId",
                table: "BookMeetingRooms");

            migrationBuilder.DropIndex(
                name: "IX_BookMeetingRooms_RegistrantUserId",
                table: "BookMeetingRooms");

            // The composite index on room and time range goes away; only a single-column RoomId
            // index is rebuilt later.
            migrationBuilder.DropIndex(
                name: "IX_BookMeetingRooms_RoomId_StartUtc_EndUtc",
                table: "BookMeetingRooms");

            migrationBuilder.DropIndex(
                name: "IX_BookMeetingRooms_Status",
                table: "BookMeetingRooms");

            migrationBuilder.DropPrimaryKey(
                name: "PK_BookMeetingRoomParticipants",
                table: "BookMeetingRoomParticipants");

            migrationBuilder.DropIndex(
                name: "IX_BookMeetingRoomParticipants_BookMeetingRoomId_RegistrantUse~",
                table: "BookMeetingRoomParticipants");

            migrationBuilder.DropIndex(
                name: "IX_BookMeetingRoomParticipants_RegistrantUserId",
                table: "BookMeetingRoomParticipants");

            // Dropping columns discards their data; a later Up step cannot recover these
            // recurrence values.
            migrationBuilder.DropColumn(
                name: "ByDay",
                table: "recurrence_rule_meeting_rooms");

            migrationBuilder.DropColumn(
                name: "ByMonth",
                table: "recurrence_rule_meeting_rooms");

            migrationBuilder.DropColumn(
                name: "BySetPos",
                table: "recurrence_rule_meeting_rooms");

            migrationBuilder.DropColumn(
                name: "Until",
                table: "recurrence_rule_meeting_rooms");

            migrationBuilder.DropColumn(
                name: "WeekStart",
                table: "recurrence_rule_meeting_rooms");

            migrationBuilder.DropColumn(
                name: "CancelledAt",
                table: "BookMeetingRooms");

            migrationBuilder.DropColumn(
                name: "CancelledById",
                table: "BookMeetingRooms");

            // MeetingRoomId is removed outright, while RoomId stays as the booking's only link to
            // a meeting room.
            migrationBuilder.DropColumn(
                name: "MeetingRoomId",
                table: "BookMeetingRooms");

            migrationBuilder.DropColumn(
                name: "MinuteTakerId",
                table: "BookMeetingRooms");

            migrationBuilder.DropColumn(
                name: "OrganizerId",
                table: "BookMeetingRooms");

            migrationBuilder.DropColumn(
                name: "RowVersion",
                table: "BookMeetingRooms");

            migrationBuilder.DropColumn(
                name: "Timezone",
                table: "BookMeetingRooms");

            // Table renames come before column renames, because every later step addresses tables
            // by the singular names set here.
            migrationBuilder.RenameTable(
                name: "recurrence_rule_meeting_rooms",
                newName: "RecurrenceRuleMeetingRoom");

            migrationBuilder.RenameTable(
                name: "BookMeetingRooms",
                newName: "BookMeetingRoom");

            migrationBuilder.RenameTable(
                name: "BookMeetingRoomParticipants",
                newName: "BookMeetingRoomParticipant");

            // Stored frequency values carry over unchanged under the new column name.
            migrationBuilder.RenameColumn(
                name: "Frequency",
                table: "RecurrenceRuleMeetingRoom",
                newName: "Type");

            // Start instants keep their stored values; with Timezone already dropped, nothing
            // records the zone they were entered in.
            migrationBuilder.RenameColumn(
                name: "StartUtc",
                table: "BookMeetingRoom",
                newName: "StartMeetingTime");

            // EndUtc goes back to EndMeetingTime, so the end instants keep their meaning.
            // StartMeetingDate is added again below and filled from StartMeetingTime.
            migrationBuilder.RenameColumn(
                name: "EndUtc",
                table: "BookMeetingRoom",
                newName: "EndMeetingTime");

            // The participant link column returns to UserId, but no foreign key to Employees is
            // added for it again below.
            migrationBuilder.RenameColumn(
                name: "RegistrantUserId",
                table: "BookMeetingRoomParticipant",
                newName: "UserId");

            // Only the default of 1 is removed; existing intervals stay, and new rows must supply
            // one.
            migrationBuilder.AlterColumn<int>(
                name: "Interval",
                table: "RecurrenceRuleMeetingRoom",
                type: "integer",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer",
                oldDefaultValue: 1);

            // Existing recurrence rows get an empty JSON array, which the jsonb column accepts.
            migrationBuilder.AddColumn<string>(
                name: "Schedules",
                table: "RecurrenceRuleMeetingRoom",
                type: "jsonb",
                nullable: false,
                defaultValue: "[]");

            // The column becomes required, with an empty string as the default for rows inserted
            // without a value.
            migrationBuilder.AlterColumn<string>(
                name: "RegistrationDetails",
                table: "BookMeetingRoom",
                type: "character varying(500)",
                maxLength: 500,
                nullable: false,
                defaultValue: "",
                oldClrType: typeof(string),
                oldType: "character varying(500)",
                oldMaxLength: 500,
                oldNullable: true);

            // The limit shrinks from 1000 to 500 characters, so any stored note longer than 500
            // characters makes this step fail in PostgreSQL.
            migrationBuilder.AlterColumn<string>(
                name: "Note",
                table: "BookMeetingRoom",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "character varying(1000)",
                oldMaxLength: 1000,
                oldNullable: true);

            // Same precondition as Note: existing reasons must fit in 250 characters.
            migrationBuilder.AlterColumn<string>(
                name: "CancellationReason",
                table: "BookMeetingRoom",
                type: "character varying(250)",
                maxLength: 250,
                nullable: true,
                oldClrType: typeof(string),
                oldType: "character varying(500)",
                oldMaxLength: 500,
                oldNullable: true);

            // Every existing booking gets its start date back from its start time.
            migrationBuilder.AddColumn<DateTimeOffset>(
                name: "StartMeetingDate",
                table: "BookMeetingRoom",
                type: "timestamp with time zone",
                nullable: false,
                defaultValue: new DateTimeOffset(new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified), new TimeSpan(0, 0, 0, 0, 0)));

            // Runs after both renames, so it must use the singular table name and
            // StartMeetingTime; identifiers are quoted because PostgreSQL folds unquoted names to
            // lower case. The full instant is copied, time of day included, replacing the
            // placeholder default on each row.
            migrationBuilder.Sql("UPDATE \"BookMeetingRoom\" SET \"StartMeetingDate\" = \"StartMeetingTime\"");

            // Nullable, so existing bookings get NULL here.
            migrationBuilder.AddColumn<string>(
                name: "RegistrantUserName",
                table: "BookMeetingRoom",
                type: "text",
                nullable: true);

            // Existing bookings all get 0, since nothing copies a value into this column.
            migrationBuilder.AddColumn<int>(
                name: "TargetUser",
                table: "BookMeetingRoom",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Not filled from RegistrantUserId or any other column; every existing booking holds 0
            // after this step.
            migrationBuilder.AddColumn<int>(
                name: "UserId",
                table: "BookMeetingRoom",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "UserName",
                table: "BookMeetingRoom",
                type: "text",
                nullable: true);

            // The step carries no conversion clause of its own, so PostgreSQL's own
            // text-to-integer rules decide what happens to the stored status values.
            migrationBuilder.AlterColumn<int>(
                name: "Status",
                table: "BookMeetingRoomParticipant",
                type: "integer",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "text");

            // Only the default of false is removed; stored flags stay as they are.
            migrationBuilder.AlterColumn<bool>(
                name: "IsPresent",
                table: "BookMeetingRoomParticipant",
                type: "boolean",
                nullable: false,
                oldClrType: typeof(bool),
                oldType: "boolean",
                oldDefaultValue: false);

            // Required column, so existing participants get an empty string.
            migrationBuilder.AddColumn<string>(
                name: "UserName",
                table: "BookMeetingRoomParticipant",
                type: "character varying(100)",
                maxLength: 100,
                nullable: false,
                defaultValue: "");

            // Primary keys are rebuilt on Id under constraint names that match the renamed tables.
            migrationBuilder.AddPrimaryKey(
                name: "PK_RecurrenceRuleMeetingRoom",
                table: "RecurrenceRuleMeetingRoom",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_BookMeetingRoom",
                table: "BookMeetingRoom",
                column: "Id");

            migrationBuilder.AddPrimaryKey(
                name: "PK_BookMeetingRoomParticipant",
                table: "BookMeetingRoomParticipant",
                column: "Id");

            // Replaces the dropped composite index and also serves the RoomId foreign key added
            // below.
            migrationBuilder.CreateIndex(
                name: "IX_BookMeetingRoom_RoomId",
                table: "BookMeetingRoom",
                column: "RoomId");

            migrationBuilder.CreateIndex(
                name: "IX_BookMeetingRoomParticipant_BookMeetingRoomId",
                table: "BookMeetingRoomParticipant",
                column: "BookMeetingRoomId");

            // Restrict means a meeting room that still has bookings cannot be deleted.
            migrationBuilder.AddForeignKey(
                name: "FK_BookMeetingRoom_MeetingRoom_RoomId",
                table: "BookMeetingRoom",
                column: "RoomId",
                principalTable: "MeetingRoom",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // Deleting a booking also deletes its participants.
            migrationBuilder.AddForeignKey(
                name: "FK_BookMeetingRoomParticipant_BookMeetingRoom_BookMeetingRoomId",
                table: "BookMeetingRoomParticipant",
                column: "BookMeetingRoomId",
                principalTable: "BookMeetingRoom",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Id is both this table's key and its link to the booking, so each booking has at most
            // one recurrence rule, and deleting the booking deletes the rule.
            migrationBuilder.AddForeignKey(
                name: "FK_RecurrenceRuleMeetingRoom_BookMeetingRoom_Id",
                table: "RecurrenceRuleMeetingRoom",
                column: "Id",
                principalTable: "BookMeetingRoom",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
