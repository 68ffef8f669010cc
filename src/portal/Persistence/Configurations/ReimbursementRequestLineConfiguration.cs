/*
 * Maps request lines to their table, limits Description to 500 characters and stores Amount as
 * decimal(18,2). The parent relationship repeats the request side's cascade, so deleting a request
 * deletes its lines.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using portal.Models;

namespace portal.Persistence.Configurations;

public class ReimbursementRequestLineConfiguration : IEntityTypeConfiguration<ReimbursementRequestLine>
{
    public void Configure(EntityTypeBuilder<ReimbursementRequestLine> builder)
    {
        builder.ToTable("ReimbursementRequestLines");

        builder.Property(x => x.Description)
            .HasMaxLength(500);
        builder.Property(x => x.Amount)
            .HasColumnType("decimal(18,2)");

        builder.HasOne(x => x.ReimbursementRequest)
            .WithMany(r => r.Lines)
            .HasForeignKey(x => x.ReimbursementRequestId)
            .OnDelete(DeleteBehavior.Cascade);
    }
}
