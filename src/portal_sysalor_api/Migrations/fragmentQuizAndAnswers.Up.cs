/*
 * Upgrades the schema so that fragment items can point to a quiz, and adds quiz and
 * question-answer storage. The column, tables, index and foreign key are created in an order where
 * each step only references objects that already exist. The constraint on FragmentItems comes last
 * because it needs the MolliroQuizzes table to be in place.
 */
using System;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250924084605_fragmentQuizAndAnswers")]
    public partial class fragmentQuizAndAnswers : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing FragmentItems rows stay valid with no quiz; null means no quiz
            // is linked.
            migrationBuilder.AddColumn<Guid>(
                name: "MolliroQuizId",
                table: "FragmentItems",
                type: "uuid",
                nullable: true);

            // Every quiz row must carry question text, because Question is non-nullable.
            migrationBuilder.CreateTable(
                name: "MolliroQuizzes",
                columns: table => new
                {
                    Id = table.Column<Guid>(type: "uuid", nullable: false),
                    CreatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    UpdatedAt = table.Column<DateTime>(type: "timestamp with time zone", nullable: false),
                    Question = table.Column<string>(type: "text", nullable: false)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_MolliroQuizzes", x => x.Id);
                });

            migrationBuilder.CreateTable(
                name: "MolliroQuestionAnswers",
                columns: table => new
                {
                    MolliroQuestionsId = table.Column<Guid>(type: "uuid", nullable: false),
                    AnswerId = table.Column<Guid>(type: "uuid", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key lets each question-and-answer pair appear at most once.
                    table.PrimaryKey("PK_MolliroQuestionAnswers", x => new { x.MolliroQuestionsId, x.AnswerId });
                    // Deleting a MolliroQuestions row also removes its answer links here.
                    table.ForeignKey(
                        name: "FK_MolliroQuestionAnswers_MolliroQuestions_MolliroQuestionsId",
                        column: x => x.MolliroQuestionsId,
                        principalTable: "MolliroQuestions",
                        principalColumn: "Id",
                        onDelete: ReferentialAction.Cascade);
                });

            // Indexes the new link column so that lookups of fragment items by quiz avoid a full
            // scan.
            migrationBuilder.CreateIndex(
                name: "IX_FragmentItems_MolliroQuizId",
                table: "FragmentItems",
                column: "MolliroQuizId");

            // No onDelete is passed, so deleting a quiz does not cascade to fragment items.
            migrationBuilder.AddForeignKey(
                name: "FK_FragmentItems_MolliroQuizzes_MolliroQuizId",
                table: "FragmentItems",
                column: "MolliroQuizId",
                principalTable: "MolliroQuizzes",
                principalColumn: "Id");
        }
    }
}
