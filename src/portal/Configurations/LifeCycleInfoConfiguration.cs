/*
 * Sets up the owned LifeCycleInfo value on any owning entity, giving its status, archive flag and
 * archive reference fixed column names instead of owner-prefixed ones.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using portal.Models;

namespace portal.Configurations
{
    public static class LifeCycleInfoConfiguration
    {
        public static void Configure<TEntity>(OwnedNavigationBuilder<TEntity, LifeCycleInfo> lifecycle) where TEntity : class
        {
            // The status is stored as a string rather than its underlying value.
            lifecycle.Property(l => l.Status)
                     .HasConversion<string>()
                     .HasColumnName("Status");

            lifecycle.Property(l => l.IsArchived)
                     .HasColumnName("IsArchived");

            // The archive reference is limited to 500 characters.
            lifecycle.Property(l => l.ArchiveReference)
                     .HasMaxLength(500)
                     .HasColumnName("ArchiveReference");
        }
    }

}
