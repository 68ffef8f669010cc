/*
 * Renames the quiz table that belongs to course lessons and rebuilds its primary key, its lesson
 * index name and both foreign keys under names built from the new table name, with Down undoing
 * each step. Up first drops the two foreign keys that touch the table and then its primary key,
 * because these constraints carry the old table name. It then renames the table and the index, and
 * finally re-adds the key and the constraints. Both foreign keys keep cascade delete, so only
 * names change and the relations between tables stay the same.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250920051547_Course_Quiz")]
    public partial class Course_Quiz : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The answers table references the quiz table's primary key, so this constraint is
            // dropped before that key; dropping the key first would fail on the dependency.
            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseQuiz_Employee_Answers_CourseQuiz_CourseQuizId",
                table: "Course_CourseQuiz_Employee_Answers");

            migrationBuilder.DropForeignKey(
                name: "FK_CourseQuiz_Course_CourseLessons_CourseLessonId",
                table: "CourseQuiz");

            // The key is dropped only so it can be re-added under a new name; the Id column itself
            // stays.
            migrationBuilder.DropPrimaryKey(
                name: "PK_CourseQuiz",
                table: "CourseQuiz");

            // Renaming keeps the existing rows, so no quiz data is copied or lost.
            migrationBuilder.RenameTable(
                name: "CourseQuiz",
                newName: "Course_CourseQuizzes");

            // The table argument already uses the new name, because the index moved with the
            // renamed table.
            migrationBuilder.RenameIndex(
                name: "IX_CourseQuiz_CourseLessonId",
                table: "Course_CourseQuizzes",
                newName: "IX_Course_CourseQuizzes_CourseLessonId");

            migrationBuilder.AddPrimaryKey(
                name: "PK_Course_CourseQuizzes",
                table: "Course_CourseQuizzes",
                column: "Id");

            // This constraint name ends in a trailing "~", so Down must drop it by this exact
            // string.
            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseQuiz_Employee_Answers_Course_CourseQuizzes_Cou~",
                table: "Course_CourseQuiz_Employee_Answers",
                column: "CourseQuizId",
                principalTable: "Course_CourseQuizzes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // With cascade delete, deleting a lesson removes its quizzes, and through the
            // constraint above also their answer rows.
            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseQuizzes_Course_CourseLessons_CourseLessonId",
                table: "Course_CourseQuizzes",
                column: "CourseLessonId",
                principalTable: "Course_CourseLessons",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down follows the same order as Up: it drops the constraints and the key first,
            // renames the table back, then recreates them under their old names.
            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseQuiz_Employee_Answers_Course_CourseQuizzes_Cou~",
                table: "Course_CourseQuiz_Employee_Answers");

            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseQuizzes_Course_CourseLessons_CourseLessonId",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropPrimaryKey(
                name: "PK_Course_CourseQuizzes",
                table: "Course_CourseQuizzes");

            migrationBuilder.RenameTable(
                name: "Course_CourseQuizzes",
                newName: "CourseQuiz");

            // The table argument is the restored old name, since the rename back has already run.
            migrationBuilder.RenameIndex(
                name: "IX_Course_CourseQuizzes_CourseLessonId",
                table: "CourseQuiz",
                newName: "IX_CourseQuiz_CourseLessonId");

            migrationBuilder.AddPrimaryKey(
                name: "PK_CourseQuiz",
                table: "CourseQuiz",
                column: "Id");

            // The original constraint names are restored so the schema matches its state before
            // Up.
            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseQuiz_Employee_Answers_CourseQuiz_CourseQuizId",
                table: "Course_CourseQuiz_Employee_Answers",
                column: "CourseQuizId",
                principalTable: "CourseQuiz",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_CourseQuiz_Course_CourseLessons_CourseLessonId",
                table: "CourseQuiz",
                column: "CourseLessonId",
                principalTable: "Course_CourseLessons",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);
        }
    }
}
