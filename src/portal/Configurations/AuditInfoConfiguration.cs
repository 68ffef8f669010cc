/*
 * Sets up the owned AuditInfo value for any owning entity type: optional links to the creating and
 * updating records, each with its own foreign key, where deleting a referenced record is not
 * cascaded to audited rows.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using portal.Models;

namespace portal.Configurations
{
    public static class AuditInfoConfiguration
    {
        public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, AuditInfo> audit)
            where TEntity : class
        {
            audit.HasOne(a => a.CreatedBy)
                 .WithMany()
                 .HasForeignKey(a => a.CreatedById)
                 .OnDelete(DeleteBehavior.Restrict);

            audit.HasOne(a => a.UpdatedBy)
                 .WithMany()
                 .HasForeignKey(a => a.UpdatedById)
                 .OnDelete(DeleteBehavior.Restrict);

            // Fixed column names replace the default owner-prefixed names, and IsRequired(false)
            // lets a row exist with no recorded creator or updater.
            audit.Property(a => a.CreatedById).HasColumnName("CreatedById").IsRequired(false);
            audit.Property(a => a.UpdatedById).HasColumnName("UpdatedById").IsRequired(false);
        }
    }
}
