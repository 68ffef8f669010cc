/*
 * Applies the shared id-only Tag setup from the base configuration first, then adds a unique index
 * so no two tags share a Name.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using portal.Models;

namespace portal.Configurations;

public class TagConfiguration : BaseModelWithOnlyIdConfiguration<Tag>
{
    public override void Configure(EntityTypeBuilder<Tag> builder)
    {
        base.Configure(builder);

        builder.HasIndex(t => t.Name).IsUnique();
    }
}
