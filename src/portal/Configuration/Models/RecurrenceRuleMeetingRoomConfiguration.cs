/*
 * Maps the meeting-room recurrence rule onto its own table after the base setup. Frequency,
 * interval and week start are required, while the day, month and set-position lists are stored as
 * PostgreSQL integer arrays.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using portal.Enums;
using portal.Models;

namespace portal.Configuration.Models
{
    /// <summary>
    /// Configuração da entidade RecurrenceRuleMeetingRoom para Entity Framework.
    /// </summary>
    public class RecurrenceRuleMeetingRoomConfiguration : BaseModelConfiguration<RecurrenceRuleMeetingRoom>
    {
        public override void Configure(EntityTypeBuilder<RecurrenceRuleMeetingRoom> builder)
        {
            base.Configure(builder);

            // Interval falls back to 1 and WeekStart to Monday as column defaults. Because Monday
            // is also the sentinel, EF leaves WeekStart out of the insert when it holds Monday and
            // lets the database fill it in. Any other day is written explicitly.
            builder.ToTable("RecurrenceRule_MeetingRooms");

            // Frequency
            builder.Property(r => r.Frequency)
                .IsRequired();

            // Interval
            builder.Property(r => r.Interval)
                .IsRequired()
                .HasDefaultValue(1);

            // OccurrenceCount
            builder.Property(r => r.OccurrenceCount);

            // Until
            builder.Property(r => r.Until);

            // WeekStart
            builder.Property(r => r.WeekStart)
                .IsRequired()
                .HasDefaultValue(System.DayOfWeek.Monday)
                .HasSentinel(DayOfWeek.Monday);

            // ByDay
            builder.Property(r => r.ByDay)
                .HasColumnType("integer[]");

            // ByMonth
            builder.Property(r => r.ByMonth)
                .HasColumnType("integer[]");

            // BySetPos
            builder.Property(r => r.BySetPos)
                .HasColumnType("integer[]");
            
            // Until is nullable, so every rule without an end date shares a null key in this
            // non-unique index.
            builder.HasIndex(r => r.Until);
        }
    }
}
