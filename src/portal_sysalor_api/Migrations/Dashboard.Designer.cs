using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using Npgsql.EntityFrameworkCore.PostgreSQL.Metadata;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251106090329_Dashboard")]
    partial class Dashboard
    {
    }
}
