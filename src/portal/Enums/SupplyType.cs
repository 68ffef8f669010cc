namespace portal.Enums
{
    /// <summary>
    /// Not a flags enum: one value cannot mark a supply both Consumable and Perishable.
    /// </summary>
    public enum SupplyType
    {
        Consumable, // Dùng hết
        NonConsumable, // Không dùng hết
        Perishable, // Dễ hư hỏng
        NonPerishable // Không dễ hư hỏng
    }
}
