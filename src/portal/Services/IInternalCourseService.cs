/*
 * Declares the internal-course contract on top of the filtered base CRUD service, laid out as a
 * hierarchy in which sections are read by course, lessons by section, quizzes by lesson, and
 * questions and per-employee attempts by quiz. Most levels get their own create, read, update and
 * delete calls, and sections and lessons also get reorder calls keyed by their parent id.
 * Course-level extras cover employee assignment, tag updates, status changes, duplication and
 * paged listing per employee.
 */
using portal.Attributes;
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface IInternalCourseService : IBaseService<InternalCourse, InternalCourseDTO, CreateInternalCourseDTO, UpdateInternalCourseDTO, FilterInternalCourseDTO>
{
    /// <summary>
    /// Takes the full list of employee ids for the course in one call and returns the
    /// course-employee records.
    /// </summary>
    Task<IEnumerable<CourseEmployeeDTO>> SetAssignedEmployeesAsync(int courseId, List<int> employeeIds);
    Task<IEnumerable<CourseEmployeeDTO>> GetAssignedEmployeesAsync(int courseId);
    Task<PagedResponse<InternalCourseDTO>> GetCoursesByEmployeeAsync(int employeeId, FilterInternalCourseDTO filter);
    /// <summary>
    /// Returns a string rather than the updated course DTO.
    /// </summary>
    Task<string> ChangeStatusAsync(int courseId, CourseStatusDTO status);


    /// <summary>
    /// Takes a list of tag ids for the course and returns the course DTO.
    /// </summary>
    Task<InternalCourseDTO> UpdateTagsByCourseIdAsync(int courseId, List<int> tagIds);

    /// <summary>
    /// Takes the id as a long, while the other course calls here take an int.
    /// </summary>
    Task<InternalCourseDTO> UpdateAsync(long id, UpdateInternalCourseDTO dto);
    Task<IEnumerable<CourseSectionDTO>> GetSectionsByCourseAsync(int courseId);
    Task<CourseSectionDTO> CreateSectionAsync(int courseid, string title);

    Task<InternalCourseDTO> DuplicateAsync(int id);
    Task<CourseSectionDTO> UpdateSectionAsync(int sectionId, string title);
    Task<bool> DeleteSectionAsync(int sectionId);
    /// <summary>
    /// Takes the course id plus its section ids listed in the wanted order.
    /// </summary>
    Task<IEnumerable<CourseSectionDTO>> ReorderSectionsAsync(int courseId, List<int> orderedSectionIds);

    // Lesson service methods

    Task<IEnumerable<CourseLessonDTO>> GetLessonsBySectionAsync(int sectionId);
    Task<CourseLessonDTO> CreateLessonAsync(CreateCourseLessonDTO dto);
    Task<CourseLessonDTO> UpdateLessonAsync(int id, UpdateCourseLessonDTO dto);
    Task<bool> DeleteLessonAsync(int lessonId);
    /// <summary>
    /// Takes the section id plus its lesson ids listed in the wanted order.
    /// </summary>
    Task<IEnumerable<CourseLessonDTO>> ReorderLessonsAsync(int sectionId, List<int> orderedLessonIds);
    Task<CourseLessonDTO> GetLessonByIdAsync(int lessonId);
    Task<CourseSectionDTO> GetSectionByIdAsync(int sectionId);


    // quizzes

    Task<IEnumerable<CourseQuizDTO>> GetQuizzesByLessonAsync(int lessonId);
    Task<CourseQuizDTO> GetQuizByIdAsync(int quizId);
    Task<CourseQuizDTO> CreateQuizAsync(CreateCourseQuizDTO dto);
    Task<CourseQuizDTO> UpdateQuizAsync(int id, UpdateCourseQuizDTO dto);

    Task<bool> DeleteQuizAsync(int quizId);
    /// <summary>
    /// Creates questions in bulk for one quiz and returns them as a list.
    /// </summary>
    Task<IEnumerable<QuizQuestionDTO>> CreateQuizQuestionAsync(int quizId, List<CreateQuizQuestionDTO> createDtos);
    /// <summary>
    /// Updates questions in bulk for one quiz, unlike deletion below, which takes a single question
    /// id.
    /// </summary>
    Task<IEnumerable<QuizQuestionDTO>> UpdateQuizQuestionAsync(int quizId, List<UpdateQuizQuestionDTO> updateDtos);
    Task<bool> DeleteQuizQuestionAsync(int questionId);


    // employee quiz attempts

    Task<IEnumerable<CourseQuizEmployeeAnswerAttemptDTO>> GetAllQuizAttemptsAsync(int quizId, int employeeId);
    /// <summary>
    /// Attempts are keyed by quiz and employee when created or listed, and afterwards by attempt id
    /// for drafting, updating, submitting, deleting and reading.
    /// </summary>
    Task<CourseQuizEmployeeAnswerAttemptDTO> CreateQuizAttemptAsync(int quizId, int employeeId);
    /// <summary>
    /// Takes a batch of answer DTOs for the attempt and returns a string, not the attempt.
    /// </summary>
    Task<string> DraftQuizAttemptAsync(int attemptId, List<CreateCourseQuizEmployeeAnswerDTO> answerAttemptDto);
    Task<CourseQuizEmployeeAnswerAttemptDTO> UpdateQuizAttemptAsync(int attemptId, UpdateCourseQuizEmployeeAnswerAttemptDTO answerAttemptDto);
    Task<string> UpdateQuizAnswerAsync(int attemptId, List<UpdateCourseQuizEmployeeAnswerDTO> newAnswerDtos);
    Task<string> SubmitQuizAttemptAsync(int attemptId);
    Task<bool> DeleteQuizAttemptAsync(int attemptId);

    Task<CourseQuizEmployeeAnswerAttemptDTO> GetQuizAttemptByIdAsync(int attemptId);

    /// <summary>
    /// Returns one attempt for a quiz and employee, whereas the listing call above returns all of
    /// them.
    /// </summary>
    Task<CourseQuizEmployeeAnswerAttemptDTO> GetQuizAttemptByQuizIdAsync(int quizId, int employeeId);

    /// <summary>
    /// Takes the employee id besides the attempt id, unlike the other attempt-id calls.
    /// </summary>
    Task<bool> MarkAsFinalAttemptAsync(int attemptId, int employeeId);
}
