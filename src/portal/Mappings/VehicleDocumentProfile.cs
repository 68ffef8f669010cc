using AutoMapper;
using portal.Models;
using portal.DTOs;

namespace portal.Mappings;

public class VehicleDocumentProfile : BaseModelWithOnlyIdProfile<VehicleDocument, VehicleDocumentDTO, VehicleDocumentCreateDTO, VehicleDocumentUpdateDTO> {
	public VehicleDocumentProfile() : base() {
		// Only the entity-to-DTO map and the update map are declared here; other maps come from
		// the base profile.
		CreateMap<VehicleDocument, VehicleDocumentDTO>();
		CreateMap<VehicleDocumentUpdateDTO, VehicleDocument>();
		CreateMap<VehicleDocumentUpdateDTO, VehicleDocument>();
	}
}
