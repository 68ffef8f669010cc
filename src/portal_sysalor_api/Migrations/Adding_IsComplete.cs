using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251025024824_Adding_IsComplete")]
    public partial class Adding_IsComplete : Migration
    {
    }
}
