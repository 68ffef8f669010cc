using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251103034432_Add_WorkflowId_To_ARWNodes")]
    public partial class Add_WorkflowId_To_ARWNodes : Migration
    {
    }
}
