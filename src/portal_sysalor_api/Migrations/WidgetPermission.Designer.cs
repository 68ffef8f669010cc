#pragma warning disable CS1591
using Microsoft.EntityFrameworkCore.Migrations;

namespace portal_sysalor_api.Migrations
{
    public partial class WidgetPermission : Migration
    {
    }
}
