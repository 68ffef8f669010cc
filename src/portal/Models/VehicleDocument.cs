using portal.Enums;

namespace portal.Models
{
    /// <summary>
    /// Representa os documentos de um veículo.
    /// </summary>
    public class VehicleDocument : BaseModelWithOnlyId
    {
        /// <summary>
        /// Identificador do veículo a que o documento pertence.
        /// </summary>
        public int VehicleId { get; set; }

        /// <summary>
        /// Persisted as a string, see the configuration.
        /// </summary>
        public VehicleDocumentType Type { get; set; }

        /// <summary>
        /// Veículo a que o documento pertence.
        /// </summary>
        public Vehicle Vehicle { get; set; } = null!;

        /// <summary>
        /// URL pública do documento no armazenamento remoto.
        /// </summary>
        public string PublicUrl { get; set; } = string.Empty;

        /// <summary>
        /// Required foreign key. Deleting the document cascades to this row.
        /// </summary>
        public int DocumentId { get; set; }

        /// <summary>
        /// Documento.
        /// </summary>
        public Document Document { get; set; } = null!;

        /// <summary>
        /// Nome do documento.
        /// </summary>
        public string DocumentName { get; set; } = null!;

        /// <summary>
        /// Caminho remoto do documento no armazenamento remoto.
        /// </summary>
        public string RemotePath { get; set; } = string.Empty;

        /// <summary>
        /// Tipo MIME do documento.
        /// </summary>
        public string MimeType { get; set; } = null!;

        /// <summary>
        /// Extensões do documento.
        /// </summary>
        public string Extensions { get; set; } = null!;
    }
}
