/*
 * Rolls back a PostgreSQL schema change through Entity Framework Core's Down step. It tears out
 * the per-question quiz layout and attempt tracking, and gives the quiz and answer tables their
 * earlier shape. Steps run in order: each constraint, index or key is removed before the table or
 * column it depends on. The new primary key and foreign keys are added only after the columns they
 * use exist. The Molliro quiz tables and the FragmentItems link to them are removed last.
 */
using System;
using System.Collections.Generic;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class fragmentQuizAndAnswers : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Constraint names ending in ~ are EF Core's shortened forms, cut to PostgreSQL's
            // 63-character identifier limit, and must match the database exactly. Both foreign
            // keys are dropped before the tables named in them, because PostgreSQL refuses to drop
            // a table that a constraint still references.
            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseQuiz_Employee_Answers_Course_CourseQuiz_Employ~",
                table: "Course_CourseQuiz_Employee_Answers");

            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseQuiz_Employee_Answers_Course_QuizQuestions_Qui~",
                table: "Course_CourseQuiz_Employee_Answers");

            migrationBuilder.DropTable(
                name: "Course_CourseQuiz_Employee_Answer_Attempts");

            migrationBuilder.DropTable(
                name: "Course_QuizAnswers");

            migrationBuilder.DropTable(
                name: "Course_QuizQuestions");

            // The old primary key is removed here so that a composite key on CourseQuizId and
            // EmployeeId can replace it once both columns exist.
            migrationBuilder.DropPrimaryKey(
                name: "PK_Course_CourseQuiz_Employee_Answers",
                table: "Course_CourseQuiz_Employee_Answers");

            // This index must go before its QuizQuestionId column is dropped below.
            migrationBuilder.DropIndex(
                name: "IX_Course_CourseQuiz_Employee_Answers_QuizQuestionId",
                table: "Course_CourseQuiz_Employee_Answers");

            migrationBuilder.DropColumn(
                name: "AttemptLimit",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropColumn(
                name: "IsMandatory",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropColumn(
                name: "PassScore",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropColumn(
                name: "ShuffleOptions",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropColumn(
                name: "ShuffleQuestions",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropColumn(
                name: "TimeLimit",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropColumn(
                name: "QuizQuestionId",
                table: "Course_CourseQuiz_Employee_Answers");

            // Renaming keeps each column's data. Status values carry over under the name
            // QuestionType, and the attempt column's values become EmployeeId, which the index
            // rename below and the Employees foreign key then rely on.
            migrationBuilder.RenameColumn(
                name: "Status",
                table: "Course_CourseQuizzes",
                newName: "QuestionType");

            migrationBuilder.RenameColumn(
                name: "CourseQuizEmployeeAnswerAttempt",
                table: "Course_CourseQuiz_Employee_Answers",
                newName: "EmployeeId");

            migrationBuilder.RenameIndex(
                name: "IX_Course_CourseQuiz_Employee_Answers_CourseQuizEmployeeAnswer~",
                table: "Course_CourseQuiz_Employee_Answers",
                newName: "IX_Course_CourseQuiz_Employee_Answers_EmployeeId");

            migrationBuilder.AddColumn<List<int>>(
                name: "CorrectOptionIndex",
                table: "Course_CourseQuizzes",
                type: "integer[]",
                nullable: false);

            migrationBuilder.AddColumn<List<string>>(
                name: "Options",
                table: "Course_CourseQuizzes",
                type: "text[]",
                nullable: false);

            // A non-nullable column added to a table that already has rows needs a fill value, so
            // existing quizzes get Points 0 and, below, an empty Question.
            migrationBuilder.AddColumn<int>(
                name: "Points",
                table: "Course_CourseQuizzes",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<string>(
                name: "Question",
                table: "Course_CourseQuizzes",
                type: "text",
                nullable: false,
                defaultValue: "");

            migrationBuilder.AlterColumn<List<string>>(
                name: "Answers",
                table: "Course_CourseQuiz_Employee_Answers",
                type: "text[]",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "text");

            // Dropping the Npgsql identity annotation leaves Id a plain bigint, so the database no
            // longer generates its values and inserts must supply them.
            migrationBuilder.AlterColumn<long>(
                name: "Id",
                table: "Course_CourseQuiz_Employee_Answers",
                type: "bigint",
                nullable: false,
                oldClrType: typeof(long),
                oldType: "bigint")
                .OldAnnotation("Npgsql:ValueGenerationStrategy", NpgsqlValueGenerationStrategy.IdentityByDefaultColumn);

            migrationBuilder.AddColumn<int>(
                name: "CourseQuizId",
                table: "Course_CourseQuiz_Employee_Answers",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Existing rows receive year 1, midnight, with unspecified kind as their AnsweredAt.
            // Score below is nullable, so it needs no default.
            migrationBuilder.AddColumn<DateTime>(
                name: "AnsweredAt",
                table: "Course_CourseQuiz_Employee_Answers",
                type: "timestamp with time zone",
                nullable: false,
                defaultValue: new DateTime(1, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified));

            migrationBuilder.AddColumn<int>(
                name: "Score",
                table: "Course_CourseQuiz_Employee_Answers",
                type: "integer",
                nullable: true);

            // Under this key each employee can hold at most one answer row per quiz; for example,
            // quiz 5 with employee 12 may appear only once.
            migrationBuilder.AddPrimaryKey(
                name: "PK_Course_CourseQuiz_Employee_Answers",
                table: "Course_CourseQuiz_Employee_Answers",
                columns: new[] { "CourseQuizId", "EmployeeId" });

            // With cascade delete, removing a quiz or an employee also deletes the answer rows
            // that point to it.
            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseQuiz_Employee_Answers_Course_CourseQuizzes_Cou~",
                table: "Course_CourseQuiz_Employee_Answers",
                column: "CourseQuizId",
                principalTable: "Course_CourseQuizzes",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseQuiz_Employee_Answers_Employees_EmployeeId",
                table: "Course_CourseQuiz_Employee_Answers",
                column: "EmployeeId",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // The FragmentItems foreign key is dropped first so that MolliroQuizzes can be
            // removed.
            migrationBuilder.DropForeignKey(
                name: "FK_FragmentItems_MolliroQuizzes_MolliroQuizId",
                table: "FragmentItems");

            migrationBuilder.DropTable(
                name: "MolliroQuestionAnswers");

            migrationBuilder.DropTable(
                name: "MolliroQuizzes");

            // The index is dropped ahead of its MolliroQuizId column.
            migrationBuilder.DropIndex(
                name: "IX_FragmentItems_MolliroQuizId",
                table: "FragmentItems");

            migrationBuilder.DropColumn(
                name: "MolliroQuizId",
                table: "FragmentItems");
        }
    }
}
