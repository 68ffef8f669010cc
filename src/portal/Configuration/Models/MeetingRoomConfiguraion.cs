/*
 * Maps the meeting room entity to the MeetingRoom table, requiring name, location and seat count
 * and capping both text columns' lengths.
 */
using portal.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace portal.Configuration.Models;

public class MeetingRoomConfiguraion : BaseModelConfiguration<MeetingRoom> {
	public override void Configure(EntityTypeBuilder<MeetingRoom> builder) {
		// Base settings apply first; the calls below then add to them.
		base.Configure(builder);

		builder.ToTable("MeetingRoom");
		builder.Property(r => r.Name).HasMaxLength(200).IsRequired();
		builder.Property(r => r.Location).HasMaxLength(300).IsRequired();
		builder.Property(r => r.Seats).IsRequired();
	}
}
