using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;

#pragma warning disable CA1814 // Prefer jagged arrays over multidimensional

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(portal.Db.ApplicationDbContext))]
    [Migration("20251120043653_Procurement1")]
    public partial class Procurement1 : Migration
    {
    }
}
