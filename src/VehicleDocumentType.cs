/// <summary>
/// Not a flags enum: a value names exactly one type, and an unset value reads as Image.
/// </summary>
public enum VehicleDocumentType
{
    Image,
    RegistrationCard, // Cavet
    InspectionCertificate, // Dang kiem
    CompulsoryInsurance, // Bao hiem xe bat buoc
    VehicleInsurance, // Bao hiem vat chat xe
}
