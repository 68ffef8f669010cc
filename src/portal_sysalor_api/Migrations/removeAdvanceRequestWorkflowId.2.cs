using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20251103012932_removeAdvanceRequestWorkflowId")]
    public partial class removeAdvanceRequestWorkflowId : Migration
    {
    }
}
