#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250918064852_fixBookVehicle2")]
    public partial class fixBookVehicle2 : Migration
    {
    }
}
