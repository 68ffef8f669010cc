using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using portal.Db;

#nullable disable

namespace portal_sysalor_api.Migrations
{
    [DbContext(typeof(ApplicationDbContext))]
    [Migration("20250903063235_addBookMeetingRoom")]
    public partial class addBookMeetingRoom : Migration
    {
        public addBookMeetingRoom()
        {
        }
    }
}
