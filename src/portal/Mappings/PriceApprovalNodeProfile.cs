/*
 * Registers AutoMapper maps between workflow node entities and their read, create and update DTOs.
 * Base node maps are declared first, and each price approval map pulls in the matching base map's
 * member settings through IncludeBase, then maps StepType directly. Read DTOs map both ways, while
 * create and update DTOs map only into entities.
 */
using AutoMapper;
using portal.Models;
using portal.DTOs;
using portal.Enums;

namespace portal.Mappings
{
    public class PriceApprovalNodeProfile : BaseWorkflowNodeProfile<LeaveRequestNode, LeaveRequestNodeDTO, LeaveRequestNodeCreateDTO, LeaveRequestNodeUpdateDTO, BaseModel, BaseModelDTO, BaseModelCreateDTO, BaseModelUpdateDTO>
    {
        public PriceApprovalNodeProfile()
        {
            // Base node mappings
            CreateMap<BaseWorkflowNode, WorkflowNodeDTO>().ReverseMap();
            // Create and update DTOs get no ReverseMap, so entities cannot be mapped back into
            // them.
            CreateMap<WorkflowNodeCreateDTO, BaseWorkflowNode>();
            CreateMap<WorkflowNodeUpdateDTO, BaseWorkflowNode>();

            // PriceApprovalNode -> PriceApprovalNodeDTO
            CreateMap<PriceApprovalNode, PriceApprovalNodeDTO>()
                .IncludeBase<BaseWorkflowNode, WorkflowNodeDTO>()
                .ForMember(d => d.StepType, mc => mc.MapFrom(s => s.StepType))
                .ForMember(d => d.StepTypeName, mc => mc.Ignore())
                .AfterMap((src, dest) => {
                    // StepTypeName is skipped during member mapping and filled here from the enum
                    // value's name; an undefined enum value gives its number as text instead.
                    dest.StepTypeName = src.StepType.ToString();
                });

            // PriceApprovalNodeCreateDTO -> PriceApprovalNode
            CreateMap<PriceApprovalNodeCreateDTO, PriceApprovalNode>()
                .IncludeBase<WorkflowNodeCreateDTO, BaseWorkflowNode>()
                .ForMember(d => d.StepType, mc => mc.MapFrom(s => s.StepType));

            // PriceApprovalNodeUpdateDTO -> PriceApprovalNode
            CreateMap<PriceApprovalNodeUpdateDTO, PriceApprovalNode>()
                .IncludeBase<WorkflowNodeUpdateDTO, BaseWorkflowNode>()
                .ForMember(d => d.StepType, mc => mc.MapFrom(s => s.StepType));
            
            // PriceApprovalNodeDTO -> PriceApprovalNode (Update from DTO)
            CreateMap<PriceApprovalNodeDTO, PriceApprovalNode>()
                .IncludeBase<WorkflowNodeDTO, BaseWorkflowNode>()
                .ForMember(d => d.StepType, mc => mc.MapFrom(s => s.StepType))
                .ForMember(d => d.Workflow, mc => mc.Ignore());
        }
    }
}
