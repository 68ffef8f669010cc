namespace portal.Enums {
    /// <summary>
    /// An unset contract type reads as FullTime (0); Contract is 2.
    /// </summary>
    public enum EmploymentContractType {
        FullTime,      // Toàn thời gian
        PartTime,      // Bán thời gian
        Contract,      // Hợp đồng
        Temporary,     // Tạm thời
        Internship,    // Thực tập
        Volunteer      // Tình nguyện
    }
}
