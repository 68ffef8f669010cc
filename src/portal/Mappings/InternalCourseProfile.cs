/*
 * Defines the AutoMapper maps for internal courses: entity to read DTO, create and update DTOs to
 * entity, and entity-to-entity copies of the whole course graph. The read map flattens tags,
 * counts lessons and employees, and reduces the cover image to a URL string. The update map copies
 * only non-null values onto an existing entity. The self-maps let a course be mapped onto a new
 * course: sections, lessons, quizzes, questions, answers, documents, tags and employee links are
 * copied with their Ids left unmapped.
 */
using System;
using System.Linq;
using AutoMapper;
using portal.DTOs;
using portal.Enums;
using portal.Models;

namespace portal.Mappings
{
    public class InternalCourseProfile : BaseModelProfile<InternalCourse, InternalCourseDTO, CreateInternalCourseDTO, UpdateInternalCourseDTO>
    {
        public InternalCourseProfile()
        {
            // Entity → ReadDTO
            CreateMap<InternalCourse, InternalCourseDTO>()
                .ForMember(dest => dest.CourseTags, opt => opt.MapFrom(src => src.CourseTags.Select(ct => ct.Tag)))
                .ForMember(dest => dest.AssignedEmployees, opt => opt.MapFrom(src => src.AssignedEmployees))
                .ForMember(dest => dest.LessonCount, opt => opt.MapFrom(src => src.Sections.Sum(s => s.Lessons.Count)))
                .ForMember(dest => dest.AssignedEmployeeCount, opt => opt.MapFrom(src => src.AssignedEmployees.Count))
                // Ensure CoverImage is flat URL string
                .ForMember(dest => dest.CoverImage, opt => opt.MapFrom(src => src.CoverImage != null ? src.CoverImage.Url ?? string.Empty : string.Empty))
                .ForMember(dest => dest.AverageScore, opt => opt.Ignore())
                .ForMember(dest => dest.CompletedEmployeeCount, opt => opt.Ignore());

            // CreateDTO → Entity
            CreateMap<CreateInternalCourseDTO, InternalCourse>()
                .ForMember(d => d.CoverImage, o => o.Ignore());

            // UpdateDTO → Entity
            CreateMap<UpdateInternalCourseDTO, InternalCourse>()
                .ForAllMembers(opt => opt.Condition((src, dest, srcMember) => srcMember != null));

            // Nested type mappings needed when cascade-saving
            CreateMap<InternalCourse, InternalCourse>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.Status, o => o.MapFrom(_ => CourseStatus.Draft))
                .ForMember(d => d.Sections, o => o.MapFrom(s => s.Sections))
                .ForMember(d => d.CourseTags, o => o.MapFrom(s => s.CourseTags))
                .ForMember(d => d.AssignedEmployees, o => o.MapFrom(s => s.AssignedEmployees))
                .ForMember(d => d.AuditInfo, o => o.Ignore())
                .ForMember(d => d.CreatedAt, o => o.Ignore())
                .ForMember(d => d.UpdatedAt, o => o.Ignore());

            // AutoMapper uses these element maps for the nested collections above, so every copied
            // child also has its Id left unmapped.
            CreateMap<CourseSection, CourseSection>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.Lessons, o => o.MapFrom(s => s.Lessons));

            CreateMap<CourseLesson, CourseLesson>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.Quizzes, o => o.MapFrom(s => s.Quizzes))
                .ForMember(d => d.Document, o => o.MapFrom(s => s.Document));

            // Copied quizzes are reset to Draft, like the course.
            CreateMap<CourseQuiz, CourseQuiz>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.Questions, o => o.MapFrom(s => s.Questions))
                .ForMember(d => d.Status, o => o.MapFrom(_ => QuizStatus.Draft));

            // ToList gives the copied question and answer new lists instead of the source's
            // collection objects.
            CreateMap<QuizQuestion, QuizQuestion>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.QuizAnswer, o => o.MapFrom(s => s.QuizAnswer))
                .ForMember(d => d.Options, o => o.MapFrom(s => s.Options.ToList()))
                .ForMember(d => d.Explanations, o => o.MapFrom(s => s.Explanations.ToList()));

            CreateMap<QuizAnswer, QuizAnswer>()
                .ForMember(d => d.Id, o => o.Ignore())
                .ForMember(d => d.CorrectAnswers, o => o.MapFrom(s => s.CorrectAnswers.ToList()));

            CreateMap<Document, Document>()
                .ForMember(d => d.Id, o => o.Ignore());

            CreateMap<CourseTag, CourseTag>()
                .ForMember(d => d.Id, o => o.Ignore());

            CreateMap<CourseEmployee, CourseEmployee>()
                .ForMember(d => d.Id, o => o.Ignore());
        }
    }
}
