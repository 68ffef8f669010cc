/*
 * Maps a vehicle's document link onto its own table after the id-only base setup, joining each row
 * to one vehicle and one stored document.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using portal.Models;

namespace portal.Configuration.Models
{
    /// <summary>
    /// Configuração da entidade VehicleDocument para Entity Framework.
    /// </summary>
    public class VehicleDocumentConfiguration : BaseModelWithOnlyIdConfiguration<VehicleDocument>
    {
        public override void Configure(EntityTypeBuilder<VehicleDocument> builder)
        {
            base.Configure(builder);
            
            builder.ToTable("Vehicle_Vehicle_Document");

            // Propriedades
            builder.Property(vd => vd.Type)
            .IsRequired()
            .HasConversion<string>();

            // The Type enum is saved as its name text rather than its number.
            builder.Property(vd => vd.DocumentName)
            .IsRequired()
            .HasMaxLength(255);

            builder.HasOne(vd => vd.Vehicle)
            .WithMany(v => v.VehicleDocuments)
            .HasForeignKey(vd => vd.VehicleId)
            .OnDelete(DeleteBehavior.Cascade);

            // Deleting either the vehicle or the stored document removes this row; Document keeps
            // no collection pointing back to these links.
            builder.HasOne(vd => vd.Document)
            .WithMany()
            .HasForeignKey(vd => vd.DocumentId)
            .OnDelete(DeleteBehavior.Cascade);
            
            // Stops the same stored document from being linked twice to one vehicle.
            builder.HasIndex(vd => new { vd.VehicleId, vd.DocumentId })
            .IsUnique();
        }
    }
}
