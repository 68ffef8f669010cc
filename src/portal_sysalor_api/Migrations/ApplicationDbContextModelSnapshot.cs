using Microsoft.EntityFrameworkCore.Infrastructure;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    internal partial class ApplicationDbContextModelSnapshot : ModelSnapshot
    {
    }
}
