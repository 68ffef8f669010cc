using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    public partial class addStatusToMeetingRoom : Migration
    {
    }
}
