using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    /// <inheritdoc />
    [Microsoft.EntityFrameworkCore.Infrastructure.DbContext(typeof(portal.Db.ApplicationDbContext))]
    [Microsoft.EntityFrameworkCore.Migrations.Migration("20250910094530_addParticipantIds")]
    public partial class addParticipantIds : Migration
    {
    }
}
