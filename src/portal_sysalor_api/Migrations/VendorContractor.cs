namespace portal_sysalor_api.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using portal.Db;

    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251205042653_VendorContractor")]
    public partial class VendorContractor : Migration
    {
    }
}
