using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class VendorProposal : Migration
    {
    }
}
