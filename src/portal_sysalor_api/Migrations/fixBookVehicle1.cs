namespace portal_sysalor_api.Migrations
{
    using Microsoft.EntityFrameworkCore.Infrastructure;
    using Microsoft.EntityFrameworkCore.Migrations;
    using portal.Db;
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250917035344_fixBookVehicle1")]
    public partial class fixBookVehicle1 : Migration
    {
    }
}
