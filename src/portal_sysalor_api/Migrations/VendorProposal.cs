/*
 * Reverses the VendorProposal schema change on PostgreSQL. It removes the
 * CompanyProjects-to-Vendors foreign key and its index, drops the three VendorProposal tables and
 * the four Vendors contact columns, then restores CompanyProjects.ClientId as bigint and re-adds
 * ClientName.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using NpgsqlTypes;
using portal.Db;
using portal_sysalor_api.Foundations;

#nullable disable

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace portal_sysalor_api.Migrations
{
    public partial class VendorProposal : Migration
    {
        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // The constraint ties ClientId to Vendors, so it must go first; ClientId's index and
            // type cannot change while the constraint still depends on the column.
            migrationBuilder.DropForeignKey(
                name: "FK_CompanyProjects_Vendors_ClientId",
                table: "CompanyProjects");

            migrationBuilder.DropTable(
                name: "VendorProposalNodes");

            migrationBuilder.DropTable(
                name: "VendorProposalVendors");

            migrationBuilder.DropTable(
                name: "VendorProposalWorkflows");

            migrationBuilder.DropIndex(
                name: "IX_CompanyProjects_ClientId",
                table: "CompanyProjects");

            migrationBuilder.DropColumn(
                name: "ContactEmail",
                table: "Vendors");

            migrationBuilder.DropColumn(
                name: "ContactPhoneNumber",
                table: "Vendors");

            migrationBuilder.DropColumn(
                name: "ContactPosition",
                table: "Vendors");

            migrationBuilder.DropColumn(
                name: "Website",
                table: "Vendors");

            // Widening integer to bigint fits every existing value, so no row is lost or rejected.
            migrationBuilder.AlterColumn<long>(
                name: "ClientId",
                table: "CompanyProjects",
                type: "bigint",
                nullable: false,
                oldClrType: typeof(int),
                oldType: "integer");

            // Existing rows get the default value, which lets the column be added as NOT NULL
            // without failing on rows already present.
            migrationBuilder.AddColumn<string>(
                name: "ClientName",
                table: "CompanyProjects",
                type: "character varying(200)",
                maxLength: 200,
                nullable: false,
                defaultValue: "");
        }
    }
}
