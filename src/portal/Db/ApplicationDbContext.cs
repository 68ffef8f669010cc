using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using portal.Configuration.Models;
using portal.Models;

namespace portal.Db;

public class ApplicationDbContext(DbContextOptions<ApplicationDbContext> options) : DbContext(options)
{
    public DbSet<Employee> Employees => Set<Employee>();
    public DbSet<Vehicle> Vehicles => Set<Vehicle>();
    public DbSet<BookVehicle> BookVehicles => Set<BookVehicle>();
    public DbSet<BookVehicleEmployee> BookVehicleEmployees => Set<BookVehicleEmployee>();
    public DbSet<Asset> Assets => Set<Asset>();
    public DbSet<AssetCategory> AssetCategories => Set<AssetCategory>();
    public DbSet<MeetingRoomAsset> MeetingRoomAssets => Set<MeetingRoomAsset>();
    public DbSet<MeetingRoom> MeetingRooms => Set<MeetingRoom>();
    public DbSet<BookMeetingRoom> BookMeetingRooms => Set<BookMeetingRoom>();
    public DbSet<WidgetDefinition> WidgetDefinitions => Set<WidgetDefinition>();
    public DbSet<UserDashboard> UserDashboards => Set<UserDashboard>();
    public DbSet<WidgetConfiguation> WidgetConfiguations => Set<WidgetConfiguation>();
    public DbSet<GatePassWorkflow> GatePassWorkflows => Set<GatePassWorkflow>();
    public DbSet<GatePassNode> GatePassNodes => Set<GatePassNode>();
    public DbSet<LeaveRequestWorkflow> LeaveRequestWorkflows => Set<LeaveRequestWorkflow>();
    public DbSet<InternalCourse> InternalCourses => Set<InternalCourse>();
    public DbSet<CourseEmployee> CourseEmployees => Set<CourseEmployee>();
    public DbSet<SystemJobHistory> SystemJobHistories => Set<SystemJobHistory>();
    public DbSet<AnnualLeaveTransaction> AnnualLeaveTransactions => Set<AnnualLeaveTransaction>();

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);

        modelBuilder.ApplyConfiguration(new MeetingRoomConfiguraion());
        modelBuilder.ApplyConfiguration(new BaseModelConfiguration<Vehicle>());
        modelBuilder.ApplyConfiguration(new BaseModelConfiguration<BookVehicle>());
        modelBuilder.ApplyConfiguration(new BaseModelConfiguration<Asset>());
        modelBuilder.ApplyConfiguration(new BaseModelConfiguration<AssetCategory>());
        modelBuilder.ApplyConfiguration(new BaseModelConfiguration<BookMeetingRoom>());
        modelBuilder.ApplyConfiguration(new BaseModelConfiguration<GatePassWorkflow>());
        modelBuilder.ApplyConfiguration(new BaseModelConfiguration<GatePassNode>());
        modelBuilder.ApplyConfiguration(new BaseModelConfiguration<LeaveRequestWorkflow>());
        modelBuilder.ApplyConfiguration(new BaseModelConfiguration<InternalCourse>());

        modelBuilder.Entity<Employee>(e =>
        {
            e.HasOne(x => x.PersonalInfo).WithOne().HasForeignKey<EmployeePersonalInfo>(p => p.EmployeeId);
            e.HasOne(x => x.CompanyInfo).WithOne().HasForeignKey<EmployeeCompanyInfo>(c => c.EmployeeId);
        });

        modelBuilder.Entity<BookVehicle>(b =>
        {
            b.HasOne(x => x.RegistrantUser).WithMany().HasForeignKey(x => x.RegistrantUserId).OnDelete(DeleteBehavior.Restrict);
            b.HasOne(x => x.ApprovedBy).WithMany().HasForeignKey(x => x.ApprovedById).OnDelete(DeleteBehavior.Restrict);
            b.HasOne(x => x.Driver).WithMany().HasForeignKey(x => x.DriverId).OnDelete(DeleteBehavior.NoAction);
        });

        // The create and update shapes let these be left out.
        modelBuilder.Entity<Asset>().Property(a => a.Description).IsRequired(false);
        modelBuilder.Entity<Asset>().Property(a => a.SerialNumber).IsRequired(false);
        modelBuilder.Entity<AssetCategory>().Property(c => c.Description).IsRequired(false);
        modelBuilder.Entity<MeetingRoomAsset>().HasKey(x => new { x.MeetingRoomId, x.AssetId });

        modelBuilder.Entity<UserDashboard>().OwnsMany(d => d.Widgets);

        // Stored as jsonb, as the migrations have it.
        modelBuilder.Entity<WidgetDefinition>().Property(w => w.RequiredPermissions)
            .HasColumnType("jsonb")
            .HasConversion(
                v => JsonSerializer.Serialize(v, (JsonSerializerOptions?)null),
                v => JsonSerializer.Deserialize<List<string>>(v, (JsonSerializerOptions?)null) ?? new List<string>(),
                new ValueComparer<List<string>>(
                    (a, b) => a!.SequenceEqual(b!),
                    v => v.Aggregate(0, (h, s) => HashCode.Combine(h, s.GetHashCode())),
                    v => v.ToList()));
    }
}
