/*
 * Schema migration for the course tables that adds archive, status and audit columns and moves the
 * link from a quiz answer to its question onto a new bigint column. Up runs in the order written:
 * it first frees the answer-to-question foreign key name and index, then adds and alters columns,
 * copies existing question links, builds indexes, and only then adds foreign keys. Down undoes
 * these changes. It drops the keys before the indexes and columns they depend on, then restores
 * the old column types and the old key on QuizQuestionId.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(portal.Db.ApplicationDbContext))]
    [Migration("20250925081837_addRecordAndAudit")]
    public partial class addRecordAndAudit : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The same constraint name is reused for the new key on QuizQuestionId1 later in Up,
            // so the old key on QuizQuestionId must be gone by then. Dropping it here also leaves
            // QuizQuestionId free of the constraint before its type changes.
            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseQuiz_Employee_Answers_Course_QuizQuestions_Qui~",
                table: "Course_CourseQuiz_Employee_Answers");

            // Up creates no new index on QuizQuestionId. QuizQuestionId1 gets its own index
            // instead, and Down restores this one.
            migrationBuilder.DropIndex(
                name: "IX_Course_CourseQuiz_Employee_Answers_QuizQuestionId",
                table: "Course_CourseQuiz_Employee_Answers");

            // Every existing question gets Sequence 0, so questions already in a quiz all share
            // the same value until it is set.
            migrationBuilder.AddColumn<int>(
                name: "Sequence",
                table: "Course_QuizQuestions",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // Status changes from integer to text in place and keeps its not-null rule.
            // InternalCourse_Status, added below as a separate integer column, starts at 0 for
            // every existing course rather than taking the old Status number.
            migrationBuilder.AlterColumn<string>(
                name: "Status",
                table: "Course_InternalCourses",
                type: "text",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            // Nullable, so existing courses get no archive reference; values are capped at 500
            // characters.
            migrationBuilder.AddColumn<string>(
                name: "ArchiveReference",
                table: "Course_InternalCourses",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true);

            // The audit columns are nullable so existing rows can stay null. Each one's index and
            // its Restrict foreign key to Employees are added near the end of Up, after all
            // columns exist.
            migrationBuilder.AddColumn<int>(
                name: "CreatedById",
                table: "Course_InternalCourses",
                type: "integer",
                nullable: true);

            // Not nullable, so the default 0 is what fills every row that exists when this runs.
            migrationBuilder.AddColumn<int>(
                name: "InternalCourse_Status",
                table: "Course_InternalCourses",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            // The false default marks every existing course as not archived.
            migrationBuilder.AddColumn<bool>(
                name: "IsArchived",
                table: "Course_InternalCourses",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<int>(
                name: "UpdatedById",
                table: "Course_InternalCourses",
                type: "integer",
                nullable: true);

            // Course sections get the same nullable CreatedById and UpdatedById pair as internal
            // courses, indexed and tied to Employees further down.
            migrationBuilder.AddColumn<int>(
                name: "CreatedById",
                table: "Course_CourseSections",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "UpdatedById",
                table: "Course_CourseSections",
                type: "integer",
                nullable: true);

            // Quizzes get the same archive pair as internal courses: an optional reference of up
            // to 500 characters and an IsArchived flag that defaults to false.
            migrationBuilder.AddColumn<string>(
                name: "ArchiveReference",
                table: "Course_CourseQuizzes",
                type: "character varying(500)",
                maxLength: 500,
                nullable: true);

            // Existing quizzes start with CourseQuiz_Status 0.
            migrationBuilder.AddColumn<int>(
                name: "CourseQuiz_Status",
                table: "Course_CourseQuizzes",
                type: "integer",
                nullable: false,
                defaultValue: 0);

            migrationBuilder.AddColumn<int>(
                name: "CreatedById",
                table: "Course_CourseQuizzes",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<bool>(
                name: "IsArchived",
                table: "Course_CourseQuizzes",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            migrationBuilder.AddColumn<int>(
                name: "UpdatedById",
                table: "Course_CourseQuizzes",
                type: "integer",
                nullable: true);

            // QuizQuestionId is narrowed from nullable bigint to non-null integer with default 0.
            // It stays on the table but no longer carries the foreign key, which moves to
            // QuizQuestionId1.
            migrationBuilder.AlterColumn<int>(
                name: "QuizQuestionId",
                table: "Course_CourseQuiz_Employee_Answers",
                type: "integer",
                nullable: false,
                defaultValue: 0,
                oldClrType: typeof(long),
                oldType: "bigint",
                oldNullable: true);

            // Both IsCorrect and Score below are non-null with defaults, so existing answers are
            // recorded as not correct and with a score of 0.
            migrationBuilder.AddColumn<bool>(
                name: "IsCorrect",
                table: "Course_CourseQuiz_Employee_Answers",
                type: "boolean",
                nullable: false,
                defaultValue: false);

            // The answer's link to a question moves to this new bigint column, and the foreign key
            // created below points here instead of at QuizQuestionId. Existing rows take their
            // question from QuizQuestionId, so the cascade key finds it.
            migrationBuilder.AddColumn<long>(
                name: "QuizQuestionId1",
                table: "Course_CourseQuiz_Employee_Answers",
                type: "bigint",
                nullable: false,
                defaultValue: 0L);

            // This runs after QuizQuestionId1 exists and after QuizQuestionId has become integer,
            // so each value widens into the bigint column. It must come before the foreign key on
            // QuizQuestionId1. Until it runs, every row holds the default 0, and adding the key
            // checks each row against Course_QuizQuestions.Id. The double quotes keep the
            // mixed-case table and column names as they were created.
            migrationBuilder.Sql("UPDATE \"Course_CourseQuiz_Employee_Answers\" SET \"QuizQuestionId1\" = \"QuizQuestionId\"");

            // The numeric type is declared with no precision or scale.
            migrationBuilder.AddColumn<decimal>(
                name: "Score",
                table: "Course_CourseQuiz_Employee_Answers",
                type: "numeric",
                nullable: false,
                defaultValue: 0.0m);

            // Lessons are the fourth table to get the CreatedById and UpdatedById pair.
            migrationBuilder.AddColumn<int>(
                name: "CreatedById",
                table: "Course_CourseLessons",
                type: "integer",
                nullable: true);

            migrationBuilder.AddColumn<int>(
                name: "UpdatedById",
                table: "Course_CourseLessons",
                type: "integer",
                nullable: true);

            // Each audit column gets its own single-column index, created before its foreign key.
            // Down drops these indexes by the same names.
            migrationBuilder.CreateIndex(
                name: "IX_Course_InternalCourses_CreatedById",
                table: "Course_InternalCourses",
                column: "CreatedById");

            migrationBuilder.CreateIndex(
                name: "IX_Course_InternalCourses_UpdatedById",
                table: "Course_InternalCourses",
                column: "UpdatedById");

            migrationBuilder.CreateIndex(
                name: "IX_Course_CourseSections_CreatedById",
                table: "Course_CourseSections",
                column: "CreatedById");

            migrationBuilder.CreateIndex(
                name: "IX_Course_CourseSections_UpdatedById",
                table: "Course_CourseSections",
                column: "UpdatedById");

            migrationBuilder.CreateIndex(
                name: "IX_Course_CourseQuizzes_CreatedById",
                table: "Course_CourseQuizzes",
                column: "CreatedById");

            migrationBuilder.CreateIndex(
                name: "IX_Course_CourseQuizzes_UpdatedById",
                table: "Course_CourseQuizzes",
                column: "UpdatedById");

            // This index serves the new question link and replaces the one dropped on
            // QuizQuestionId.
            migrationBuilder.CreateIndex(
                name: "IX_Course_CourseQuiz_Employee_Answers_QuizQuestionId1",
                table: "Course_CourseQuiz_Employee_Answers",
                column: "QuizQuestionId1");

            migrationBuilder.CreateIndex(
                name: "IX_Course_CourseLessons_CreatedById",
                table: "Course_CourseLessons",
                column: "CreatedById");

            migrationBuilder.CreateIndex(
                name: "IX_Course_CourseLessons_UpdatedById",
                table: "Course_CourseLessons",
                column: "UpdatedById");

            // Restrict makes the database refuse to delete an employee who is still named as the
            // creator or updater of a lesson. A null in these columns needs no matching employee.
            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseLessons_Employees_CreatedById",
                table: "Course_CourseLessons",
                column: "CreatedById",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseLessons_Employees_UpdatedById",
                table: "Course_CourseLessons",
                column: "UpdatedById",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            // This key has the same name as the one dropped at the start of Up, but it now sits on
            // QuizQuestionId1 and uses Cascade, so deleting a question deletes the answers that
            // point to it.
            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseQuiz_Employee_Answers_Course_QuizQuestions_Qui~",
                table: "Course_CourseQuiz_Employee_Answers",
                column: "QuizQuestionId1",
                principalTable: "Course_QuizQuestions",
                principalColumn: "Id",
                onDelete: ReferentialAction.Cascade);

            // Quizzes, sections and internal courses get the same pair of Restrict keys to
            // Employees as lessons.
            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseQuizzes_Employees_CreatedById",
                table: "Course_CourseQuizzes",
                column: "CreatedById",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseQuizzes_Employees_UpdatedById",
                table: "Course_CourseQuizzes",
                column: "UpdatedById",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseSections_Employees_CreatedById",
                table: "Course_CourseSections",
                column: "CreatedById",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseSections_Employees_UpdatedById",
                table: "Course_CourseSections",
                column: "UpdatedById",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Course_InternalCourses_Employees_CreatedById",
                table: "Course_InternalCourses",
                column: "CreatedById",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);

            migrationBuilder.AddForeignKey(
                name: "FK_Course_InternalCourses_Employees_UpdatedById",
                table: "Course_InternalCourses",
                column: "UpdatedById",
                principalTable: "Employees",
                principalColumn: "Id",
                onDelete: ReferentialAction.Restrict);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Down removes every foreign key first so the indexes and columns they use can be
            // dropped afterwards. This includes the cascade key on QuizQuestionId1, whose name is
            // given again at the end to a key on QuizQuestionId.
            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseLessons_Employees_CreatedById",
                table: "Course_CourseLessons");

            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseLessons_Employees_UpdatedById",
                table: "Course_CourseLessons");

            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseQuiz_Employee_Answers_Course_QuizQuestions_Qui~",
                table: "Course_CourseQuiz_Employee_Answers");

            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseQuizzes_Employees_CreatedById",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseQuizzes_Employees_UpdatedById",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseSections_Employees_CreatedById",
                table: "Course_CourseSections");

            migrationBuilder.DropForeignKey(
                name: "FK_Course_CourseSections_Employees_UpdatedById",
                table: "Course_CourseSections");

            migrationBuilder.DropForeignKey(
                name: "FK_Course_InternalCourses_Employees_CreatedById",
                table: "Course_InternalCourses");

            migrationBuilder.DropForeignKey(
                name: "FK_Course_InternalCourses_Employees_UpdatedById",
                table: "Course_InternalCourses");

            // The audit and question-link indexes are dropped next, before their columns.
            migrationBuilder.DropIndex(
                name: "IX_Course_InternalCourses_CreatedById",
                table: "Course_InternalCourses");

            migrationBuilder.DropIndex(
                name: "IX_Course_InternalCourses_UpdatedById",
                table: "Course_InternalCourses");

            migrationBuilder.DropIndex(
                name: "IX_Course_CourseSections_CreatedById",
                table: "Course_CourseSections");

            migrationBuilder.DropIndex(
                name: "IX_Course_CourseSections_UpdatedById",
                table: "Course_CourseSections");

            migrationBuilder.DropIndex(
                name: "IX_Course_CourseQuizzes_CreatedById",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropIndex(
                name: "IX_Course_CourseQuizzes_UpdatedById",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropIndex(
                name: "IX_Course_CourseQuiz_Employee_Answers_QuizQuestionId1",
                table: "Course_CourseQuiz_Employee_Answers");

            migrationBuilder.DropIndex(
                name: "IX_Course_CourseLessons_CreatedById",
                table: "Course_CourseLessons");

            migrationBuilder.DropIndex(
                name: "IX_Course_CourseLessons_UpdatedById",
                table: "Course_CourseLessons");

            // Dropping these columns discards their data, such as sequences, archive flags,
            // statuses, scores and audit ids, and nothing copies it back.
            migrationBuilder.DropColumn(
                name: "Sequence",
                table: "Course_QuizQuestions");

            migrationBuilder.DropColumn(
                name: "ArchiveReference",
                table: "Course_InternalCourses");

            migrationBuilder.DropColumn(
                name: "CreatedById",
                table: "Course_InternalCourses");

            migrationBuilder.DropColumn(
                name: "InternalCourse_Status",
                table: "Course_InternalCourses");

            migrationBuilder.DropColumn(
                name: "IsArchived",
                table: "Course_InternalCourses");

            migrationBuilder.DropColumn(
                name: "UpdatedById",
                table: "Course_InternalCourses");

            migrationBuilder.DropColumn(
                name: "CreatedById",
                table: "Course_CourseSections");

            migrationBuilder.DropColumn(
                name: "UpdatedById",
                table: "Course_CourseSections");

            migrationBuilder.DropColumn(
                name: "ArchiveReference",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropColumn(
                name: "CourseQuiz_Status",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropColumn(
                name: "CreatedById",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropColumn(
                name: "IsArchived",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropColumn(
                name: "UpdatedById",
                table: "Course_CourseQuizzes");

            migrationBuilder.DropColumn(
                name: "IsCorrect",
                table: "Course_CourseQuiz_Employee_Answers");

            // Dropping QuizQuestionId1 removes the question link that Up copied. An answer keeps a
            // link only through whatever value QuizQuestionId still holds.
            migrationBuilder.DropColumn(
                name: "QuizQuestionId1",
                table: "Course_CourseQuiz_Employee_Answers");

            migrationBuilder.DropColumn(
                name: "Score",
                table: "Course_CourseQuiz_Employee_Answers");

            migrationBuilder.DropColumn(
                name: "CreatedById",
                table: "Course_CourseLessons");

            migrationBuilder.DropColumn(
                name: "UpdatedById",
                table: "Course_CourseLessons");

            // Status goes back from text to integer. The separate InternalCourse_Status column was
            // already dropped above.
            migrationBuilder.AlterColumn<int>(
                name: "Status",
                table: "Course_InternalCourses",
                type: "integer",
                nullable: false,
                oldClrType: typeof(string),
                oldType: "text");

            // QuizQuestionId returns to nullable bigint before the index and foreign key below are
            // rebuilt on it.
            migrationBuilder.AlterColumn<long>(
                name: "QuizQuestionId",
                table: "Course_CourseQuiz_Employee_Answers",
                type: "bigint",
                nullable: true,
                oldClrType: typeof(int),
                oldType: "integer");

            // This restores the index that Up dropped at its start.
            migrationBuilder.CreateIndex(
                name: "IX_Course_CourseQuiz_Employee_Answers_QuizQuestionId",
                table: "Course_CourseQuiz_Employee_Answers",
                column: "QuizQuestionId");

            // No onDelete is given, so this key gets EF Core's default of no action rather than
            // the Cascade used in Up.
            migrationBuilder.AddForeignKey(
                name: "FK_Course_CourseQuiz_Employee_Answers_Course_QuizQuestions_Qui~",
                table: "Course_CourseQuiz_Employee_Answers",
                column: "QuizQuestionId",
                principalTable: "Course_QuizQuestions",
                principalColumn: "Id");
        }
    }
}
