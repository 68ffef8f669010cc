using portal.Enums;

namespace portal.Models
{
    /// <summary>
    /// Recurrence rule for meeting-room bookings. OccurrenceCount and Until are both optional and
    /// independent here.
    /// </summary>
    public class RecurrenceRuleMeetingRoom : BaseModel
    {
        public Freq Frequency { get; set; }

        public int Interval { get; set; }

        /// <summary>
        /// Quantidade de ocorrências totais
        /// </summary>
        public int? OccurrenceCount { get; set; }

        /// <summary>
        /// Data limite da recorrência
        /// </summary>
        public DateTimeOffset? Until { get; set; }

        /// <summary>
        /// Dias da semana
        /// </summary>
        public List<DayOfWeek> ByDay { get; set; } = [];

        /// <summary>
        /// Meses do ano
        /// </summary>
        public List<int> ByMonth { get; set; } = [];

        /// <summary>
        /// Posições específicas (ex: primeira sexta do mês)
        /// </summary>
        public List<int> BySetPos { get; set; } = [];
        /// <summary>
        /// Monday matches the column default and is the EF sentinel, so an explicit Sunday is
        /// stored; see the configuration.
        /// </summary>
        public DayOfWeek WeekStart { get; set; } = System.DayOfWeek.Monday;
    }
}
