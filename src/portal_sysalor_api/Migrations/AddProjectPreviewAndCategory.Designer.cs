using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250807030035_AddProjectPreviewAndCategory")]
    public partial class AddProjectPreviewAndCategory : Migration
    {
    }
}
