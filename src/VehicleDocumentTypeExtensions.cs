/*
 * Turns a vehicle document type into a Vietnamese label for display, through one extension method
 * on the enum.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

    public static class VehicleDocumentTypeExtensions
    {
        public static string ToDisplayString(this VehicleDocumentType type)
        {
            // Any value without a listed label falls back to its enum member name instead of
            // throwing.
            return type switch
            {
                VehicleDocumentType.RegistrationCard => "Cà vẹt xe",
                VehicleDocumentType.InspectionCertificate => "Giấy đăng kiểm",
                VehicleDocumentType.CompulsoryInsurance => "Bảo hiểm bắt buộc",
                VehicleDocumentType.VehicleInsurance => "Bảo hiểm xe (khác)",
                _ => type.ToString()
            };
        }
    }
