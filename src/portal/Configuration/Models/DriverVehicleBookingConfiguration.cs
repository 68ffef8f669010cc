/*
 * Maps the booking that ties a driver and a vehicle to a vehicle request onto its own table after
 * the shared base setup. It also sets how its three foreign keys behave on delete and which key
 * combination must be unique.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using portal.Models;

namespace portal.Configuration.Models
{
    /// <summary>
    /// Configuração da entidade DriverVehicleBooking para Entity Framework.
    /// </summary>
    public class DriverVehicleBookingConfiguration : BaseModelConfiguration<DriverVehicleBooking>
    {
        public override void Configure(EntityTypeBuilder<DriverVehicleBooking> builder)
        {
            base.Configure(builder);
            
            builder.ToTable("DriverVehicleBookings");

            // Relacionamentos
            builder.HasOne(dvb => dvb.Driver)
                .WithMany()
                .HasForeignKey(dvb => dvb.DriverId)
                .IsRequired(false)
                .OnDelete(DeleteBehavior.Restrict);

            // As with the optional driver link above, Restrict blocks deleting a vehicle that
            // still has bookings; the booking rows must be removed first.
            builder.HasOne(dvb => dvb.Vehicle)
                .WithMany(v => v.DriverVehicleBookings)
                .HasForeignKey(dvb => dvb.VehicleId)
                .OnDelete(DeleteBehavior.Restrict);

            // One-to-one, with the foreign key on the booking side: deleting the vehicle request
            // cascades and removes its booking row.
            builder.HasOne(dvb => dvb.BookVehicle)
                .WithOne(bv => bv.DriverVehicleBooking)
                .HasForeignKey<DriverVehicleBooking>(dvb => dvb.BookVehicleId)
                .OnDelete(DeleteBehavior.Cascade);

            // Indexes
            builder.HasIndex(dvb => new { dvb.DriverId, dvb.VehicleId, dvb.BookVehicleId })
                .IsUnique();
        }
    }
}
