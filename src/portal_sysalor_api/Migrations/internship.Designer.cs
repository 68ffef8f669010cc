using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    partial class internship
    {
    }
}
