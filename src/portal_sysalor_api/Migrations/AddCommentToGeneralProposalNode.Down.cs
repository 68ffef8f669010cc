using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    public partial class AddCommentToGeneralProposalNode : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            migrationBuilder.DropTable(
                name: "PriceApprovalNodes");

            migrationBuilder.DropTable(
                name: "PriceApprovalWorkflows");

            migrationBuilder.DropColumn(
                name: "Comment",
                table: "GeneralProposalNodes");
        }
    }
}
