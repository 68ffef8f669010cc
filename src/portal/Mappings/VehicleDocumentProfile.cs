using AutoMapper;
using portal.Models;
using portal.DTOs;

namespace portal.Mappings;

public class VehicleDocumentProfile : BaseModelWithOnlyIdProfile<VehicleDocument, VehicleDocumentDTO, VehicleDocumentCreateDTO, VehicleDocumentUpdateDTO> {
	public VehicleDocumentProfile() : base() {
		// The entity-to-DTO, update and create maps are declared here; the reverse map comes from
		// the base profile.
		CreateMap<VehicleDocument, VehicleDocumentDTO>();
		CreateMap<VehicleDocumentUpdateDTO, VehicleDocument>();
		CreateMap<VehicleDocumentCreateDTO, VehicleDocument>();
	}
}
