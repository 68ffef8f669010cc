namespace portal.Enums
{
    /// <summary>
    /// Numbering starts at 1, so default(PurchaseOrderPaymentMethodType), which is 0, matches no
    /// member.
    /// </summary>
    public enum PurchaseOrderPaymentMethodType
    {
        /// <summary>
        /// Tiền mặt
        /// </summary>
        Cash = 1,

        /// <summary>
        /// Chuyển khoản
        /// </summary>
        BankTransfer = 2,

        PayImmediately = 3,

        PayLater = 4,

        /// <summary>
        /// Khác
        /// </summary>
        Other = 5
    }
}
