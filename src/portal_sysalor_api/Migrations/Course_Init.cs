/*
 * Reverses the course schema migration by dropping the course link, progress and answer tables,
 * then the tag, quiz, lesson, section and internal course tables. It then removes the Title column
 * from BookMeetingRooms and re-adds IsReturnedWithoutPassenger to BookVehicles.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class Course_Init : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The link and per-employee tables are dropped before the tables their names refer to.
            migrationBuilder.DropTable(
                name: "Course_Course_Employees");

            migrationBuilder.DropTable(
                name: "Course_Course_Tags");

            migrationBuilder.DropTable(
                name: "Course_CourseLesson_Employee_Progress");

            migrationBuilder.DropTable(
                name: "Course_CourseQuiz_Employee_Answers");

            migrationBuilder.DropTable(
                name: "Tag");

            migrationBuilder.DropTable(
                name: "CourseQuiz");

            migrationBuilder.DropTable(
                name: "Course_CourseLessons");

            migrationBuilder.DropTable(
                name: "Course_CourseSections");

            migrationBuilder.DropTable(
                name: "Course_InternalCourses");

            // Any stored meeting room titles are lost and are not brought back.
            migrationBuilder.DropColumn(
                name: "Title",
                table: "BookMeetingRooms");

            // Because the column is non-nullable, every existing booking row gets false, not its
            // earlier value.
            migrationBuilder.AddColumn<bool>(
                name: "IsReturnedWithoutPassenger",
                table: "BookVehicles",
                type: "boolean",
                nullable: false,
                defaultValue: false);
        }
    }
}
