#nullable disable
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Metadata;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    public partial class fixBookVehicle2 : Migration
    {
    }
}
