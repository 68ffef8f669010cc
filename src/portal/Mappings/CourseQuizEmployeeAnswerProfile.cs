/*
 * Registers AutoMapper maps between the quiz answer entity and its read, create and update DTOs,
 * inside the generic base profile.
 */
using AutoMapper;
using portal.Models;
using portal.DTOs;

namespace portal.Mappings
{
    public class CourseQuizEmployeeAnswerProfile : BaseModelWithOnlyIdProfile<CourseQuizEmployeeAnswer, CourseQuizEmployeeAnswerDTO, CreateCourseQuizEmployeeAnswerDTO, UpdateCourseQuizEmployeeAnswerDTO>
    {
        public CourseQuizEmployeeAnswerProfile()
        {
            // Map Entity to CourseQuizEmployeeAnswerDTO
            CreateMap<CourseQuizEmployeeAnswer, CourseQuizEmployeeAnswerDTO>();

            // Map CreateCourseQuizEmployeeAnswerDTO to Entity
            CreateMap<CreateCourseQuizEmployeeAnswerDTO, CourseQuizEmployeeAnswer>();

            // Map UpdateCourseQuizEmployeeAnswerDTO to Entity
            CreateMap<UpdateCourseQuizEmployeeAnswerDTO, CourseQuizEmployeeAnswer>()
                .ForAllMembers(opt => opt.Condition((src, dest, srcMember) => srcMember != null));
        }
    }
}
