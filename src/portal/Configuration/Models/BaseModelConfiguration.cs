using portal.Configurations;
using portal.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace portal.Configuration.Models;

/// <summary>
/// What every BaseModel entity shares: the owned AuditInfo.
/// </summary>
public class BaseModelConfiguration<T> : IEntityTypeConfiguration<T> where T : BaseModel {
	public virtual void Configure(EntityTypeBuilder<T> builder) {
		builder.OwnsOne(e => e.AuditInfo, audit => AuditInfoConfiguration.Configure(audit));
	}
}
