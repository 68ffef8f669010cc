/*
 * Adds an optional link from each news row to a widget: a nullable column, an index on it, and a
 * foreign key to widgets. Down undoes these steps in reverse order.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251108042207_Widget2")]
    public partial class Widget2 : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // Nullable, so existing news rows stay valid and start with no widget.
            migrationBuilder.AddColumn<int>(
                name: "WidgetId",
                table: "news",
                type: "integer",
                nullable: true);

            migrationBuilder.CreateIndex(
                name: "IX_news_WidgetId",
                table: "news",
                column: "WidgetId");

            // SetNull means deleting a widget clears WidgetId on its news rows rather than
            // deleting them, which relies on the column being nullable.
            migrationBuilder.AddForeignKey(
                name: "FK_news_widgets_WidgetId",
                table: "news",
                column: "WidgetId",
                principalTable: "widgets",
                principalColumn: "Id",
                onDelete: ReferentialAction.SetNull);
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint and then the index go before the column they depend on.
            migrationBuilder.DropForeignKey(
                name: "FK_news_widgets_WidgetId",
                table: "news");

            migrationBuilder.DropIndex(
                name: "IX_news_WidgetId",
                table: "news");

            // Any stored widget links are lost when this runs.
            migrationBuilder.DropColumn(
                name: "WidgetId",
                table: "news");
        }
    }
}
