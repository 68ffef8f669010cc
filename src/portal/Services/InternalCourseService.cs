/*
 * Manages internal training courses and the content under them: each course's tags, assigned
 * employees and cover image, its ordered sections and lessons, its quizzes with questions and
 * answer keys, and employees' attempts at those quizzes. The class extends BaseService for generic
 * paging and CRUD, and overrides creation, listing and lookup so they load the nested graphs. It
 * reads the caller's id from the current HTTP request's claims, and every write goes through the
 * shared ApplicationDbContext and SaveChangesAsync. An attempt is created as Draft, filled through
 * the draft and update methods, then graded by SubmitQuizAttemptAsync, which refreshes the
 * employee's course score through CalculateCourseScoreAsync. Publishing a course through
 * ChangeStatusAsync first recomputes the maximum scores of the course and its quizzes.
 */
using System.Text.Json;
using AutoMapper;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using portal.Db;
using portal.DTOs;
using portal.Enums;
using portal.Extensions;
using portal.Models;

namespace portal.Services
{
    /// <summary>
    /// The context, mapper and logger go to BaseService, which exposes them as _context, _mapper
    /// and _logger along with _dbSet, the InternalCourse set that the course-level methods query
    /// and add to. The accessor and the document service are the only dependencies this class holds
    /// itself.
    /// </summary>
    public class InternalCourseService(
        ApplicationDbContext context,
        IMapper mapper,
        ILogger<InternalCourseService> logger,
        IHttpContextAccessor httpContextAccessor,
        IDocumentService documentService
    ) : BaseService<InternalCourse, InternalCourseDTO, CreateInternalCourseDTO, UpdateInternalCourseDTO, FilterInternalCourseDTO>(context, mapper, logger), IInternalCourseService
    {
        /// <summary>
        /// The claims are read on every call through this accessor, so each call sees the user of
        /// the request currently being served.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;
        /// <summary>
        /// Used only to upload cover images, in CreateAsync and UpdateAsync.
        /// </summary>
        private readonly IDocumentService _documentService = documentService;

        /// <summary>
        /// Builds the course from the DTO and stamps the caller as creator and updater. The
        /// assignee set is the union of all members of the given groups and the explicit employee
        /// ids, minus the caller. The method then attaches tag links and an optional uploaded
        /// cover, and writes everything in a single SaveChangesAsync.
        /// </summary>
        public override async Task<InternalCourseDTO> CreateAsync(CreateInternalCourseDTO dto)
        {
            // If there is no HttpContext, no user or no name-identifier claim, this throws
            // UnauthorizedAccessException before anything is logged, mapped or uploaded.
            var createdById = (httpContextAccessor.HttpContext?.User?.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)?.Value)
                ?? throw new UnauthorizedAccessException("Vui lòng đăng nhập để thực hiện thao tác này.");
            // int.Parse throws FormatException when the claim value is not an integer.
            int currentUserId = int.Parse(createdById);
            // This reads the same claim as above, so userId and currentUserId always hold the same
            // value.
            int userId = int.Parse(_httpContextAccessor.HttpContext!.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)!.Value);
            var now = DateTime.UtcNow;

            _logger.LogInformation("Creating InternalCourse: {Dto}", JsonSerializer.Serialize(dto));

            var entity = _mapper.Map<InternalCourse>(dto);

            // This replaces any audit info the mapping produced, so the audit ids always come from
            // the claim and never from the request body.
            entity.AuditInfo = new AuditInfo
            {
                CreatedById = userId,
                UpdatedById = userId,
            };

            // The HashSet removes duplicates across groups and the explicit list. For example,
            // groups yielding {3, 5, 5} and explicit ids {5, 7}, with caller 7, end up as {3, 5}.
            var employeeIds = new HashSet<int>();

            if (dto.AssignedGroupIds?.Count > 0)
            {
                // A single query fetches the members of all requested groups. An employee who
                // belongs to several groups comes back more than once, and the set absorbs the
                // repeats.
                var groupEmployeeIds = await _context.EmployeeGroups
                    .Where(eg => dto.AssignedGroupIds.Contains(eg.GroupId))
                    .Select(eg => eg.EmployeeId)
                    .ToListAsync();

                foreach (var id in groupEmployeeIds)
                {
                    employeeIds.Add(id);
                }
            }

            if (dto.AssignedEmployeeIds?.Count > 0)
            {
                foreach (var id in dto.AssignedEmployeeIds)
                {
                    employeeIds.Add(id);
                }
            }
            // The creator is never assigned to their own course. Remove does nothing when the
            // caller is not in the set.
            employeeIds.Remove(currentUserId);
            // When the set ends up empty, AssignedEmployees is left as the mapper produced it.
            if (employeeIds.Count > 0)
            {
                entity.AssignedEmployees = [.. employeeIds.Select(empId => new CourseEmployee
                {
                    EmployeeId = empId,
                    AssignedAt = DateTime.UtcNow
                })];
            }

            if (dto.CourseTagIds?.Count > 0)
            {
                // The link rows carry only TagId. Because they hang off the new course's
                // collection, EF fills in their course key when the course is inserted.
                entity.CourseTags = [.. dto.CourseTagIds.Select(tagId => new CourseTag
                {
                    TagId = tagId
                })];
            }

            if (dto.CoverImageFile != null)
            {
                // The uploaded document becomes the cover and is saved together with the course
                // below. A null return leaves CoverImage null.
                Document? uploaded = await _documentService.UploadCoverImageAsync(dto.CoverImageFile);
                entity.CoverImage = uploaded;
            }

            // The course, assignment rows, tag links and cover reference are added as one graph,
            // so the single SaveChangesAsync writes them together.
            await _dbSet.AddAsync(entity);
            await _context.SaveChangesAsync();

            // Mapping happens after the save, so the DTO carries the ids the database generated.
            return _mapper.Map<InternalCourseDTO>(entity);
        }

        /// <summary>
        /// Loads the full course graph, including tags, assignments, sections, lessons with their
        /// quizzes, questions and answer keys, and lesson documents. It then maps that graph to a
        /// new InternalCourse and saves it with a marked name, fresh timestamps and the caller as
        /// creator. What the copy contains below the course is whatever the
        /// InternalCourse-to-InternalCourse mapping takes from the loaded graph. An unknown id
        /// throws KeyNotFoundException.
        /// </summary>
        public async Task<InternalCourseDTO> DuplicateAsync(int id)
        {
            // Sections are included twice because each ThenInclude chain follows a single branch:
            // one goes down to quiz answer keys and the other to each lesson's Document.
            var original = await _dbSet
            .Include(c => c.CourseTags)
            .Include(c => c.AssignedEmployees)
            .Include(c => c.Sections)
                .ThenInclude(s => s.Lessons)
                    .ThenInclude(l => l.Quizzes)
                        .ThenInclude(q => q.Questions)
                            .ThenInclude(qq => qq.QuizAnswer)
            .Include(c => c.Sections)
                .ThenInclude(s => s.Lessons)
                    .ThenInclude(l => l.Document)
            .FirstOrDefaultAsync(c => c.Id == id);

            if (original == null)
                throw new KeyNotFoundException($"Không tìm thấy khóa học có id {id}");

            // The caller becomes both creator and updater of the copy. The original's audit info
            // is not carried over.
            int userId = int.Parse(_httpContextAccessor.HttpContext!.User.FindFirst(System.Security.Claims.ClaimTypes.NameIdentifier)!.Value);

            var clone = _mapper.Map<InternalCourse>(original);
            // A fixed suffix is appended to the original name so the copy can be told apart from
            // it in listings.
            clone.Name = original.Name + " (Bản sao)";
            clone.CreatedAt = DateTime.UtcNow;
            clone.UpdatedAt = DateTime.UtcNow;

            clone.AuditInfo = new AuditInfo
            {
                CreatedById = userId,
                UpdatedById = userId,
            };

            // Every copied assignment gets the current time as AssignedAt instead of the original
            // assignment time.
            if (clone.AssignedEmployees != null)
            {
                foreach (var courseEmployee in clone.AssignedEmployees)
                {
                    courseEmployee.AssignedAt = DateTime.UtcNow;
                }
            }

            await _dbSet.AddAsync(clone);
            await _context.SaveChangesAsync();

            return _mapper.Map<InternalCourseDTO>(clone);
        }

        /// <summary>
        /// Applies a partial update: a null DTO field leaves the matching property unchanged. Tags
        /// and assignees are replaced wholesale whenever their lists are supplied, and a new cover
        /// replaces and deletes the old document. A course whose stored status is Published is
        /// rejected, and after saving the course is reloaded with sections and lessons for the
        /// response.
        /// </summary>
        public async Task<InternalCourseDTO> UpdateAsync(long id, UpdateInternalCourseDTO dto)
        {
            var entity = await _dbSet
             .Include(c => c.CourseTags)
                .ThenInclude(ct => ct.Tag)
             .Include(c => c.AssignedEmployees)
             .Include(c => c.CoverImage)
             .FirstOrDefaultAsync(c => c.Id == id) ?? throw new KeyNotFoundException($"Không tìm thấy khóa học nội bộ {id}");

            // The check uses the stored status before dto.Status is applied, so a published course
            // cannot be edited here at all, not even back to another status.
            if (entity.Status == CourseStatus.Published)
                throw new InvalidOperationException("Không thể cập nhật khóa học đã ban hành...");

            if (dto.Name != null) entity.Name = dto.Name;
            if (dto.Description != null) entity.Description = dto.Description;
            if (dto.Status.HasValue) entity.Status = dto.Status.Value;
            // A null list leaves the tags alone, while an empty list removes every tag.
            if (dto.CourseTagIds != null)
            {
                // The existing links are cleared and rebuilt from the given ids. Distinct stops a
                // repeated id, such as [4, 4], from producing two identical links.
                entity.CourseTags.Clear();
                foreach (var tagId in dto.CourseTagIds.Distinct())
                {
                    entity.CourseTags.Add(new CourseTag
                    {
                        TagId = tagId,
                        CourseId = entity.Id
                    });
                }
            }

            // Supplying either list triggers a full replacement. For example, sending only
            // AssignedGroupIds = [] clears every assignee. Unlike CreateAsync, the current user is
            // not taken out of the set.
            if (dto.AssignedEmployeeIds != null || dto.AssignedGroupIds != null)
            {
                entity.AssignedEmployees.Clear();
                var employeeIds = new HashSet<int>();

                // Builds the same union as in CreateAsync: group members first, then explicit ids,
                // with the HashSet removing duplicates.
                if (dto.AssignedGroupIds?.Count > 0)
                {
                    var groupEmployeeIds = await _context.EmployeeGroups
                        .Where(eg => dto.AssignedGroupIds.Contains(eg.GroupId))
                        .Select(eg => eg.EmployeeId)
                        .ToListAsync();

                    foreach (var empId in groupEmployeeIds)
                    {
                        employeeIds.Add(empId);
                    }
                }

                if (dto.AssignedEmployeeIds?.Count > 0)
                {
                    foreach (var empId in dto.AssignedEmployeeIds)
                    {
                        employeeIds.Add(empId);
                    }
                }

                // Every assignee gets a new row, so employees who were already assigned receive a
                // fresh AssignedAt as well.
                foreach (var employeeId in employeeIds)
                {
                    entity.AssignedEmployees.Add(new CourseEmployee
                    {
                        EmployeeId = employeeId,
                        CourseId = entity.Id,
                        AssignedAt = DateTime.UtcNow
                    });
                }
            }
            // The new cover is uploaded before the old one is removed, so the course never points
            // at a deleted document while the upload runs.
            if (dto.CoverImageFile != null)
            {
                var uploaded = await _documentService.UploadCoverImageAsync(dto.CoverImageFile);

                if (entity.CoverImage != null)
                {
                    // ExecuteDeleteAsync runs straight against the database, outside the change
                    // tracker and before the SaveChangesAsync below. The old document row is
                    // therefore gone even if that later save fails.
                    await _context.Documents
                        .Where(d => d.Id == entity.CoverImage.Id)
                        .ExecuteDeleteAsync();
                }

                entity.CoverImage = uploaded;
            }

            // One save writes the scalar fields, the rebuilt tag and assignment rows, and the new
            // cover reference.
            await _context.SaveChangesAsync();

            // Sections and lessons were not loaded for the update, so the course is reloaded to
            // return them. FirstAsync is used because the row is known to exist.
            var loaded = await _dbSet
                .Include(c => c.Sections)
                    .ThenInclude(s => s.Lessons)
                .Include(c => c.CourseTags)
                    .ThenInclude(ct => ct.Tag)
                .Include(c => c.AssignedEmployees)
                .Include(c => c.CoverImage)
                .FirstAsync(c => c.Id == id);

            return _mapper.Map<InternalCourseDTO>(loaded);
        }

        /// <summary>
        /// Lists the courses the caller may see: every Published course, plus every course the
        /// caller created, whatever its status. A null employee id from GetEmployeeId throws
        /// UnauthorizedAccessException.
        /// </summary>
        public override async Task<IEnumerable<InternalCourseDTO>> GetAllAsync()
        {
            var userId = _httpContextAccessor.HttpContext?.GetEmployeeId() ?? throw new UnauthorizedAccessException("Vui lòng đăng nhập để thực hiện thao tác này.");

            // The whole filtered list is materialized with its tags, assignees with employees,
            // cover, sections and audit info, with no paging.
            var filterQuery = await _dbSet
            .Include(c => c.CourseTags)
                .ThenInclude(ct => ct.Tag)
            .Include(c => c.AssignedEmployees)
                .ThenInclude(ce => ce.Employee)
            .Include(c => c.CoverImage)
            .Include(c => c.Sections)
            .Include(c => c.AuditInfo)
            .Where(c => c.Status == CourseStatus.Published || c.AuditInfo.CreatedById == userId)
            .ToListAsync();

            return _mapper.Map<IEnumerable<InternalCourseDTO>>(filterQuery);
        }

        /// <summary>
        /// Filtering and paging are left entirely to BaseService.
        /// </summary>
        public override async Task<PagedResponse<InternalCourseDTO>> GetAllAsync(FilterInternalCourseDTO filter)
        {
            return await base.GetAllAsync(filter);
        }

        /// <summary>
        /// Loads one course with tags, assignees, cover, and sections, lessons, quizzes, questions
        /// and answer keys. It returns null for an unknown id, whereas most other lookups in this
        /// class throw.
        /// </summary>
        public override async Task<InternalCourseDTO?> GetByIdAsync(int id)
        {
            var course = await _dbSet
                .Include(c => c.CourseTags)
                    .ThenInclude(ct => ct.Tag)
                .Include(c => c.AssignedEmployees)
                    .ThenInclude(ce => ce.Employee)
                .Include(c => c.CoverImage)
                .Include(c => c.Sections.OrderBy(s => s.Sequence))
                    .ThenInclude(s => s.Lessons.OrderBy(l => l.Sequence))
                        .ThenInclude(l => l.Quizzes)
                            .ThenInclude(q => q.Questions)
                                .ThenInclude(qq => qq.QuizAnswer)
                .FirstOrDefaultAsync(c => c.Id == id);

            if (course == null) return null;

            // The materialized collections are re-sorted in memory, so the mapper always reads
            // sections and lessons in Sequence order. For example, sections with sequences 3, 1, 2
            // come out as 1, 2, 3.
            course.Sections = [.. course.Sections.OrderBy(s => s.Sequence)];

            foreach (var section in course.Sections)
            {
                section.Lessons = [.. section.Lessons.OrderBy(l => l.Sequence)];
            }

            return _mapper.Map<InternalCourseDTO>(course);
        }

        /// <summary>
        /// Returns a course's sections with their lessons, quizzes and questions, without answer
        /// keys and with no ordering applied. An unknown course yields an empty list.
        /// </summary>
        public async Task<IEnumerable<CourseSectionDTO>> GetSectionsByCourseAsync(int courseId)
        {
            var sections = await _context.CourseSections
            .Where(s => s.CourseId == courseId)
            .Include(s => s.Lessons)
                .ThenInclude(l => l.Quizzes)
                    .ThenInclude(q => q.Questions)
            .ToListAsync();

            return _mapper.Map<IEnumerable<CourseSectionDTO>>(sections);
        }

        /// <summary>
        /// Returns a section's lessons with their quizzes and documents, unordered. An unknown
        /// section yields an empty list.
        /// </summary>
        public async Task<IEnumerable<CourseLessonDTO>> GetLessonsBySectionAsync(int sectionId)
        {
            var lessons = await _context.CourseLessons
                .Where(l => l.SectionId == sectionId)
                .Include(l => l.Quizzes)
                .Include(l => l.Document)
                .ToListAsync();

            return _mapper.Map<IEnumerable<CourseLessonDTO>>(lessons);
        }

        /// <summary>
        /// Makes the assignees exactly match employeeIds by computing a difference instead of
        /// rebuilding. Kept rows retain their AssignedAt, progress and score. For example, current
        /// {1, 2} and requested {2, 3} removes 1, adds 3 and leaves 2 untouched.
        /// </summary>
        public async Task<IEnumerable<CourseEmployeeDTO>> SetAssignedEmployeesAsync(int courseId, List<int> employeeIds)
        {
            var course = await _context.InternalCourses
                .Include(c => c.AssignedEmployees)
                .FirstOrDefaultAsync(c => c.Id == courseId)
                ?? throw new KeyNotFoundException($"Course {courseId} not found");

            var currentIds = course.AssignedEmployees.Select(a => a.EmployeeId).ToList();
            _logger.LogInformation("Current employees: " + string.Join(", ", currentIds));

            // Every current row whose employee is not in the requested list is removed, so an
            // empty list unassigns everyone.
            var toRemove = course.AssignedEmployees
                .Where(a => !employeeIds.Contains(a.EmployeeId))
                .ToList();
            _context.CourseEmployees.RemoveRange(toRemove);

            // Except also removes duplicates from the requested ids, so [3, 3] adds only one row
            // for employee 3.
            var toAdd = employeeIds.Except(currentIds).ToList();
            foreach (var empId in toAdd)
            {
                course.AssignedEmployees.Add(new CourseEmployee
                {
                    EmployeeId = empId,
                    CourseId = courseId,
                    AssignedAt = DateTime.UtcNow
                });
            }

            // The removals and the additions are written in one save.
            await _context.SaveChangesAsync();

            return _mapper.Map<IEnumerable<CourseEmployeeDTO>>(course.AssignedEmployees);
        }


        /// <summary>
        /// Returns a course's assignment rows with their employees. An unknown course gives an
        /// empty list rather than an error.
        /// </summary>
        public async Task<IEnumerable<CourseEmployeeDTO>> GetAssignedEmployeesAsync(int courseId)
        {
            var assignments = await _context.CourseEmployees
                .Include(c => c.Employee)
                .Where(ce => ce.CourseId == courseId)
                .ToListAsync();

            return _mapper.Map<IEnumerable<CourseEmployeeDTO>>(assignments);
        }

        /// <summary>
        /// Returns BaseService's filtered page for the given filter.
        /// </summary>
        public async Task<PagedResponse<InternalCourseDTO>> GetCoursesByEmployeeAsync(int employeeId, FilterInternalCourseDTO filter)
        {
            return await base.GetAllAsync(filter);
        }

        /// <summary>
        /// Switches a course to a new status and returns a confirmation text naming the old and new
        /// statuses. An unknown id throws KeyNotFoundException, and asking for the status the
        /// course already has throws InvalidOperationException.
        /// </summary>
        public async Task<string> ChangeStatusAsync(int courseId, CourseStatusDTO status)
        {
            InternalCourse course = await _context.InternalCourses.FindAsync(courseId) ?? throw new KeyNotFoundException($"Course {courseId} not found");

            var oldStatus = course.Status;

            if (oldStatus == status.Status)
                throw new InvalidOperationException($"Khóa học đã ở trạng thái {status.Status}.");

            if (status.Status == CourseStatus.Published)
            {
                // Publishing first recomputes and saves the quiz and course maximum scores in a
                // separate SaveChangesAsync, so those totals are stored before the status changes.
                await RecalculateCourseScoreAsync(course);
            }

            // The new status is written by a second save, after the recalculation.
            course.Status = status.Status;
            await _context.SaveChangesAsync();

            return $"Chuyển trạng thái khóa học từ {oldStatus} sang {course.Status} thành công.";
        }

        /// <summary>
        /// Makes the course's tag links match tagIds by computing a difference, keeping links that
        /// are still wanted. For example, existing {1, 2} and requested {2, 4} removes 1, adds 4
        /// and keeps 2. The course is then reloaded so every link carries its Tag.
        /// </summary>
        public async Task<InternalCourseDTO> UpdateTagsByCourseIdAsync(int courseId, List<int> tagIds)
        {
            var course = await _context.InternalCourses
            .Include(c => c.CourseTags)
                .ThenInclude(ct => ct.Tag)
            .FirstOrDefaultAsync(c => c.Id == courseId) ?? throw new KeyNotFoundException($"Không tìm thấy {courseId}.");

            var toRemove = course.CourseTags
                .Where(ct => !tagIds.Contains((int)ct.TagId))
                .ToList();
            _context.CourseTags.RemoveRange(toRemove);

            // RemoveRange does not take rows out of the loaded collection before saving, so this
            // set still includes the removed ids. That causes no harm, because none of those ids
            // are in tagIds.
            var existingTagIds = course.CourseTags.Select(ct => ct.TagId).ToHashSet();
            var toAddIds = tagIds.Where(id => !existingTagIds.Contains(id)).ToList();

            var toAdd = toAddIds
                .Select(tagId => new CourseTag
                {
                    CourseId = courseId,
                    TagId = tagId
                })
                .ToList();
            await _context.CourseTags.AddRangeAsync(toAdd);

            await _context.SaveChangesAsync();

            // The reload after saving fills in the Tag navigation of the newly added links for the
            // mapped result.
            var loaded = await _context.InternalCourses
                .Include(c => c.CourseTags)
                    .ThenInclude(ct => ct.Tag)
                .FirstOrDefaultAsync(c => c.Id == courseId);

            course = loaded!;

            return _mapper.Map<InternalCourseDTO>(course);
        }

        /// <summary>
        /// Looks the section up by key with FindAsync, which returns an already tracked instance
        /// when one exists, and maps it without its lessons.
        /// </summary>
        public async Task<CourseSectionDTO> GetSectionByIdAsync(int sectionId)
        {
            var section = await _context.CourseSections.FindAsync(sectionId);
            return _mapper.Map<CourseSectionDTO>(section);

        }
        /// <summary>
        /// Appends a section at the end of the course. Its Sequence is one more than the current
        /// highest, and it starts at 1 when the course has no sections yet. For example, existing
        /// sequences 1, 2, 5 give the new section 6.
        /// </summary>
        public async Task<CourseSectionDTO> CreateSectionAsync(int courseId, string title)
        {
            var course = await _context.InternalCourses.FindAsync(courseId);
            if (course == null)
                throw new KeyNotFoundException($"Course {courseId} not found");

            // When no rows match, FirstOrDefaultAsync returns 0 for the int projection, which is
            // what makes the first section get Sequence 1.
            var lastSequence = await _context.CourseSections
                .Where(s => s.CourseId == courseId)
                .OrderByDescending(s => s.Sequence)
                .Select(s => s.Sequence)
                .FirstOrDefaultAsync();

            var section = new CourseSection
            {
                CourseId = courseId,
                Title = title,
                Sequence = lastSequence + 1
            };

            _context.CourseSections.Add(section);
            await _context.SaveChangesAsync();

            return _mapper.Map<CourseSectionDTO>(section);
        }

        /// <summary>
        /// Changes only the title and throws KeyNotFoundException for an unknown section.
        /// </summary>
        public async Task<CourseSectionDTO> UpdateSectionAsync(int sectionId, string title)
        {
            var section = await _context.CourseSections.FirstOrDefaultAsync(s => s.Id == sectionId) ?? throw new KeyNotFoundException($"Section {sectionId} not found.");
            section.Title = title;
            await _context.SaveChangesAsync();

            return _mapper.Map<CourseSectionDTO>(section);
        }

        /// <summary>
        /// Either returns true after the delete is saved or throws KeyNotFoundException. It never
        /// returns false.
        /// </summary>
        public async Task<bool> DeleteSectionAsync(int sectionId)
        {
            var section = await _context.CourseSections.FirstOrDefaultAsync(s => s.Id == sectionId) ?? throw new KeyNotFoundException($"Section {sectionId} not found ");

            _context.CourseSections.Remove(section);
            await _context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Renumbers sections from 1 in the order given. The filter keeps only ids that belong to
        /// the course, so a foreign id, a missing id or a repeated id makes the count check fail
        /// and nothing is changed. For example, [7, 3] gives section 7 Sequence 1 and section 3
        /// Sequence 2. Sections left out of the list keep their old numbers.
        /// </summary>
        public async Task<IEnumerable<CourseSectionDTO>> ReorderSectionsAsync(int courseId, List<int> orderedSectionIds)
        {
            var sections = await _context.CourseSections
                .Where(s => s.CourseId == courseId && orderedSectionIds.Contains(s.Id))
                .Include(s => s.Lessons)
                .ToListAsync();

            if (sections.Count != orderedSectionIds.Count)
                throw new ArgumentException("Some section IDs are invalid for the given course");

            for (int i = 0; i < orderedSectionIds.Count; i++)
            {
                // After the count check every listed id is among the loaded sections, so First
                // cannot fail here.
                var section = sections.First(s => s.Id == orderedSectionIds[i]);
                section.Sequence = i + 1;
            }

            await _context.SaveChangesAsync();

            // Lessons were included so the returned sections carry them. The result is sorted by
            // the new sequence.
            return _mapper.Map<IEnumerable<CourseSectionDTO>>(sections.OrderBy(s => s.Sequence));
        }


        /// <summary>
        /// Loads a lesson with its quizzes, their questions and answer keys, and its document. An
        /// unknown id is passed on to the mapper rather than rejected.
        /// </summary>
        public async Task<CourseLessonDTO> GetLessonByIdAsync(int lessonId)
        {
            var lesson = await _context.CourseLessons
            .Include(l => l.Quizzes)
                .ThenInclude(q => q.Questions)
                    .ThenInclude(q => q.QuizAnswer)
            .Include(l => l.Document)
            .FirstOrDefaultAsync(l => l.Id == lessonId);

            return _mapper.Map<CourseLessonDTO>(lesson);
        }

        /// <summary>
        /// The lesson's section, sequence and other fields come entirely from the mapping. No
        /// sequence is computed here, unlike CreateSectionAsync.
        /// </summary>
        public async Task<CourseLessonDTO> CreateLessonAsync(CreateCourseLessonDTO lessonDto)
        {
            var lesson = _mapper.Map<CourseLesson>(lessonDto);
            _context.CourseLessons.Add(lesson);
            await _context.SaveChangesAsync();
            return _mapper.Map<CourseLessonDTO>(lesson);
        }

        public async Task<CourseLessonDTO> UpdateLessonAsync(int lessonId, UpdateCourseLessonDTO lessonDto)
        {
            var lesson = await _context.CourseLessons.FirstOrDefaultAsync(l => l.Id == lessonId) ?? throw new KeyNotFoundException($"Lesson {lessonId} not found");

            // The DTO is mapped onto the tracked entity, so only the changes made by the mapping
            // are saved.
            _mapper.Map(lessonDto, lesson);
            await _context.SaveChangesAsync();
            return _mapper.Map<CourseLessonDTO>(lesson);
        }

        public async Task<bool> DeleteLessonAsync(int lessonId)
        {
            var lesson = await _context.CourseLessons.FirstOrDefaultAsync(l => l.Id == lessonId) ?? throw new KeyNotFoundException($"Lesson {lessonId} not found");

            _context.CourseLessons.Remove(lesson);
            await _context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Renumbers lessons within a section from 1, following the same rules as
        /// ReorderSectionsAsync: every id must belong to the section and appear once, otherwise
        /// ArgumentException is thrown and nothing changes.
        /// </summary>
        public async Task<IEnumerable<CourseLessonDTO>> ReorderLessonsAsync(int sectionId, List<int> orderedLessonIds)
        {
            var lessons = await _context.CourseLessons
                .Where(l => l.SectionId == sectionId && orderedLessonIds.Contains(l.Id))
                .ToListAsync();

            if (lessons.Count != orderedLessonIds.Count)
                throw new ArgumentException("Some lesson IDs are invalid for the given section");

            for (int i = 0; i < orderedLessonIds.Count; i++)
            {
                var lesson = lessons.First(l => l.Id == orderedLessonIds[i]);
                lesson.Sequence = i + 1;
            }

            await _context.SaveChangesAsync();

            return _mapper.Map<IEnumerable<CourseLessonDTO>>(lessons.OrderBy(l => l.Sequence));
        }

        /// <summary>
        /// Creates a quiz and all of its questions and answer keys inside one explicit transaction.
        /// The quiz is placed after the lesson's existing quizzes, and every question must come
        /// with an answer. Any exception rolls the transaction back and is rethrown, so a
        /// half-built quiz is never stored.
        /// </summary>
        public async Task<CourseQuizDTO> CreateQuizAsync(CreateCourseQuizDTO quizDto)
        {
            // Start transaction
            var transaction = await _context.Database.BeginTransactionAsync();

            try
            {
                // Map quiz DTO → entity
                var quiz = _mapper.Map<CourseQuiz>(quizDto);

                // Calculate next sequence
                var maxSequence = await _context.CourseQuizzes
                    .Where(q => q.CourseLessonId == quizDto.CourseLessonId)
                    .MaxAsync(q => (int?)q.Sequence) ?? 0;
                quiz.Sequence = maxSequence + 1;

                // Manually map nested questions
                var questions = new List<QuizQuestion>();
                foreach (var questionDto in quizDto.Questions)
                {
                    // A question without an answer throws inside the try block, which causes a
                    // rollback before anything has been saved.
                    if (questionDto.QuizAnswer == null)
                        throw new InvalidOperationException($"Câu hỏi '{questionDto.Text}' phải đi kèm cùng câu trả lời.");

                    // The question points at the quiz and the answer points at the question, so
                    // adding the quiz inserts the whole graph with its foreign keys resolved.
                    var question = new QuizQuestion
                    {
                        Text = questionDto.Text,
                        QuizType = questionDto.QuizType,
                        CourseQuiz = quiz,
                        Options = questionDto.Options,
                        Explanations = questionDto.Explanations,
                    };

                    var quizAnswer = new QuizAnswer
                    {
                        CorrectAnswers = questionDto.QuizAnswer.CorrectAnswers,
                        QuizQuestion = question,
                        Score = questionDto.QuizAnswer.Score,
                    };

                    question.QuizAnswer = quizAnswer;
                    questions.Add(question);
                }

                quiz.Questions = questions;

                _context.CourseQuizzes.Add(quiz);

                // The save and the commit happen in that order. If the save fails, the catch block
                // rolls back.
                await _context.SaveChangesAsync();
                await transaction.CommitAsync();

                return _mapper.Map<CourseQuizDTO>(quiz);
            }
            catch
            {
                await transaction.RollbackAsync();
                throw;
            }
            finally
            {
                // The transaction is disposed on every path, after the commit or the rollback.
                await transaction.DisposeAsync();
            }
        }

        /// <summary>
        /// Returns one quiz with its questions and answer keys, plus every employee's attempts and
        /// their answers. An unknown id throws KeyNotFoundException.
        /// </summary>
        public async Task<CourseQuizDTO> GetQuizByIdAsync(int quizId)
        {
            var quiz = await _context.CourseQuizzes
            .Include(q => q.Questions)
                .ThenInclude(q => q.QuizAnswer)
            .Include(q => q.QuizEmployeeAttempts)
                .ThenInclude(a => a.Answers)
            .FirstOrDefaultAsync(q => q.Id == quizId) ?? throw new KeyNotFoundException($"Quiz {quizId} not found");

            return _mapper.Map<CourseQuizDTO>(quiz);
        }

        /// <summary>
        /// Returns a lesson's quizzes with their questions and all attempts, without answer keys.
        /// </summary>
        public async Task<IEnumerable<CourseQuizDTO>> GetQuizzesByLessonAsync(int lessonId)
        {
            var quizzes = await _context.CourseQuizzes
            .Where(q => q.CourseLessonId == lessonId)
            .Include(q => q.Questions)
            .Include(q => q.QuizEmployeeAttempts)
                .ThenInclude(a => a.Answers)
            .ToListAsync();

            return _mapper.Map<IEnumerable<CourseQuizDTO>>(quizzes);
        }

        /// <summary>
        /// The DTO is mapped onto the tracked quiz with its questions loaded, so how the questions
        /// change is decided by the mapping.
        /// </summary>
        public async Task<CourseQuizDTO> UpdateQuizAsync(int quizId, UpdateCourseQuizDTO quizDto)
        {
            var quiz = await _context.CourseQuizzes
            .Include(q => q.Questions)
            .FirstOrDefaultAsync(q => q.Id == quizId) ?? throw new KeyNotFoundException($"Không tìm thấy quiz {quizId}");

            _mapper.Map(quizDto, quiz);

            await _context.SaveChangesAsync();

            return _mapper.Map<CourseQuizDTO>(quiz);
        }

        public async Task<bool> DeleteQuizAsync(int quizId)
        {
            var quiz = await _context.CourseQuizzes.FirstOrDefaultAsync(q => q.Id == quizId) ?? throw new KeyNotFoundException($"Quiz {quizId} not found");

            _context.CourseQuizzes.Remove(quiz);
            await _context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Adds questions to an existing quiz. Each question must have as many explanations as
        /// options; for example, 4 options with 3 explanations throws ArgumentException. A question
        /// without an answer gets an empty key with score 0. Because validation happens before
        /// AddRangeAsync, one invalid DTO means none of the questions are saved.
        /// </summary>
        public async Task<IEnumerable<QuizQuestionDTO>> CreateQuizQuestionAsync(int quizId, List<CreateQuizQuestionDTO> createDtos)
        {
            var quiz = await _context.CourseQuizzes
                .Include(q => q.Questions)
                .FirstOrDefaultAsync(q => q.Id == quizId) ?? throw new KeyNotFoundException($"Không tìm thấy bộ câu hỏi {quizId}");

            var questions = new List<QuizQuestion>();
            foreach (var dto in createDtos)
            {
                if (dto.Options.Count != dto.Explanations.Count)
                    throw new ArgumentException("Số lựa chon và số giải thích phải bằng nhau");
                var question = new QuizQuestion
                {
                    CourseQuizId = quizId,
                    Text = dto.Text,
                    QuizType = dto.QuizType,
                    Options = dto.Options,
                    Explanations = dto.Explanations,
                };

                // A missing answer produces a key with no correct answers and score 0, so the
                // question never awards points when graded.
                var quizAnswer = new QuizAnswer
                {
                    CorrectAnswers = dto.QuizAnswer?.CorrectAnswers ?? [],
                    Score = dto.QuizAnswer?.Score ?? 0
                };

                question.QuizAnswer = quizAnswer;
                quizAnswer.QuizQuestion = question;
                questions.Add(question);
            }

            // Each answer key is inserted through its question's QuizAnswer navigation, together
            // with the question.
            await _context.QuizQuestions.AddRangeAsync(questions);
            await _context.SaveChangesAsync();

            return _mapper.Map<IEnumerable<QuizQuestionDTO>>(questions);
        }

        /// <summary>
        /// Updates existing questions of a quiz in place. Every DTO id must match a question of
        /// this quiz, otherwise ArgumentException is thrown before anything is mapped. When a DTO
        /// carries an answer, it is mapped onto the question's current key, or added as a new
        /// entity when the question has none.
        /// </summary>
        public async Task<IEnumerable<QuizQuestionDTO>> UpdateQuizQuestionAsync(int quizId, List<UpdateQuizQuestionDTO> updateDtos)
        {
            var quiz = await _context.CourseQuizzes
                .Include(q => q.Questions)
                    .ThenInclude(q => q.QuizAnswer)
                .FirstOrDefaultAsync(q => q.Id == quizId) ?? throw new KeyNotFoundException($"Không tìm thấy bộ câu hỏi {quizId}");

            var questionIds = updateDtos.Select(d => d.Id).ToList();
            var existingQuestions = quiz.Questions.Where(q => questionIds.Contains(q.Id)).ToList();

            if (existingQuestions.Count != updateDtos.Count)
                throw new ArgumentException("Some question IDs are invalid for the given quiz");

            foreach (var dto in updateDtos)
            {
                var question = existingQuestions.First(q => q.Id == dto.Id);

                _mapper.Map(dto, question);

                if (dto.QuizAnswer != null)
                {
                    var newQuizAnswer = new QuizAnswer();
                    newQuizAnswer = _mapper.Map(dto.QuizAnswer, question.QuizAnswer);
                    if (question.QuizAnswer == null)
                    {
                        _context.Add(newQuizAnswer);
                    }
                    else
                    {
                        question.QuizAnswer = newQuizAnswer;
                        _context.Update(newQuizAnswer);
                    }
                }
            }

            // UpdateRange marks every listed question as modified, so all their columns are
            // written even where the mapping changed nothing.
            _context.UpdateRange(existingQuestions);
            await _context.SaveChangesAsync();

            return _mapper.Map<IEnumerable<QuizQuestionDTO>>(existingQuestions);
        }

        /// <summary>
        /// Removes a question and returns true, or throws KeyNotFoundException.
        /// </summary>
        public async Task<bool> DeleteQuizQuestionAsync(int questionId)
        {
            var question = await _context.QuizQuestions.FirstOrDefaultAsync(q => q.Id == questionId) ?? throw new KeyNotFoundException($"Câu hỏi {questionId} không tồn tại");

            _context.QuizQuestions.Remove(question);
            await _context.SaveChangesAsync();

            return true;
        }
        /// <summary>
        /// Returns one employee's attempts at a quiz, newest first, with their answers. It reads
        /// without tracking, and the employee filter is applied in memory after loading all of the
        /// quiz's attempts. An unknown quiz throws, while an employee with no attempts gets an
        /// empty list.
        /// </summary>
        public async Task<IEnumerable<CourseQuizEmployeeAnswerAttemptDTO>> GetAllQuizAttemptsAsync(int quizId, int employeeId)
        {
            var quiz = await _context.CourseQuizzes
               .AsNoTracking()
               .Include(q => q.QuizEmployeeAttempts)
               .ThenInclude(at => at.Answers)
               .FirstOrDefaultAsync(q => q.Id == quizId)
               ?? throw new KeyNotFoundException($"Không tìm thấy quiz {quizId}");
            var previousAttempts = quiz.QuizEmployeeAttempts
                .Where(a => a.EmployeeId == employeeId)
                .OrderByDescending(a => a.CreatedAt)
                .ToList();

            return _mapper.Map<IEnumerable<CourseQuizEmployeeAnswerAttemptDTO>>(previousAttempts);
        }

        /// <summary>
        /// Opens a new Draft attempt numbered one more than the employee's existing attempts. Only
        /// the very first attempt starts out final. With a time limit, EndAt is that many minutes
        /// from now. For example, 2 earlier attempts and a 30-minute limit give AttemptNumber 3,
        /// IsFinalAttempt false and EndAt now plus 30 minutes.
        /// </summary>
        public async Task<CourseQuizEmployeeAnswerAttemptDTO> CreateQuizAttemptAsync(int quizId, int employeeId)
        {
            var quiz = await _context.CourseQuizzes
            .Include(q => q.Questions).ThenInclude(q => q.QuizAnswer)
            .FirstOrDefaultAsync(q => q.Id == quizId) ?? throw new KeyNotFoundException($"Không tìm thấy quiz {quizId}");

            CourseQuizEmployeeAnswerAttempt? serverAttempt = await _context.CourseQuizEmployeeAnswerAttempts
                .Where(a => a.CourseQuizId == quizId && a.EmployeeId == employeeId && a.Status == AttemptStatus.Draft)
                .FirstOrDefaultAsync();

            int existingAttemptsCount = await _context.CourseQuizEmployeeAnswerAttempts
                .Where(a => a.CourseQuizId == quizId && a.EmployeeId == employeeId)
                .CountAsync();

            decimal? existingBestScore = await _context.CourseQuizEmployeeAnswerAttempts
                .Where(a => a.CourseQuizId == quizId && a.EmployeeId == employeeId)
                .Select(a => a.Score)
                .FirstOrDefaultAsync();

            var newAttempt = new CourseQuizEmployeeAnswerAttempt
            {
                CourseQuizId = quizId,
                EmployeeId = employeeId,
                AttemptNumber = existingAttemptsCount + 1,
                Answers = [],
                IsFinalAttempt = existingAttemptsCount == 0,
                Status = AttemptStatus.Draft,
                EndAt = quiz.TimeLimit.HasValue ? DateTime.UtcNow.AddMinutes(quiz.TimeLimit.Value.TotalMinutes) : null,
                Score = 0
            };

            _context.CourseQuizEmployeeAnswerAttempts.Add(newAttempt);
            await _context.SaveChangesAsync();

            return _mapper.Map<CourseQuizEmployeeAnswerAttemptDTO>(newAttempt);
        }

        /// <summary>
        /// Deletes an attempt unless it is currently final. Since a first attempt is created final,
        /// it can only be deleted after another attempt has been made final.
        /// </summary>
        public async Task<bool> DeleteQuizAttemptAsync(int attemptId)
        {
            var attempt = await _context.CourseQuizEmployeeAnswerAttempts.FirstOrDefaultAsync(a => a.Id == attemptId) ?? throw new KeyNotFoundException($"Không tìm thấy lần làm bài {attemptId}");

            if (attempt.IsFinalAttempt)
            {
                throw new InvalidOperationException("Không thể xóa lần làm bài đã được nộp.");
            }

            _context.CourseQuizEmployeeAnswerAttempts.Remove(attempt);
            await _context.SaveChangesAsync();

            return true;
        }

        /// <summary>
        /// Returns the employee's final attempt at a quiz, with its quiz questions, answers, the
        /// quiz's attempts and the employee. It throws KeyNotFoundException when there is no final
        /// attempt.
        /// </summary>
        public async Task<CourseQuizEmployeeAnswerAttemptDTO> GetQuizAttemptByQuizIdAsync(int quizId, int employeeId)
        {
            var attempt = _context.CourseQuizEmployeeAnswerAttempts
                .OrderBy(a => a.IsFinalAttempt == true)
                .Where(a => a.CourseQuizId == quizId && a.EmployeeId == employeeId && a.IsFinalAttempt == true)
                .Include(a => a.CourseQuiz).ThenInclude(q => q.Questions)
                .Include(a => a.CourseQuiz)
                .Include(a => a.Answers).ThenInclude(an => an.QuizQuestion)
                .Include(a => a.CourseQuiz.QuizEmployeeAttempts)
                .Include(a => a.Employee)
                .LastOrDefault(a => a.IsFinalAttempt);

            if (attempt == null)
            {
                throw new KeyNotFoundException($"Không tìm thấy lần làm bài cho quiz {quizId}");
            }

            // Answer keys are loaded only for attempts that are no longer Draft, so a draft's
            // mapped questions come without them.
            if (attempt.Status != AttemptStatus.Draft)
            {
                foreach (var question in attempt.CourseQuiz.Questions)
                {
                    // Each key is explicitly loaded one at a time, which costs one database round
                    // trip per question.
                    await _context.Entry(question).Reference(q => q.QuizAnswer).LoadAsync();
                }
            }

            return _mapper.Map<CourseQuizEmployeeAnswerAttemptDTO>(attempt);
        }

        /// <summary>
        /// Makes the given attempt the employee's only final attempt at its quiz and clears the
        /// flag on all of the employee's other attempts there. A missing attempt throws
        /// NullReferenceException.
        /// </summary>
        public async Task<bool> MarkAsFinalAttemptAsync(int attemptId, int employeeId)
        {
            var currentAttempt = await _context.CourseQuizEmployeeAnswerAttempts.FirstOrDefaultAsync(a => a.Id == attemptId) ?? throw new NullReferenceException("Không tìm thấy bài làm này.");

            List<CourseQuizEmployeeAnswerAttempt> otherAttempts = await _context.CourseQuizEmployeeAnswerAttempts
            .Where(a => a.EmployeeId == employeeId
                        && a.CourseQuizId == currentAttempt.CourseQuizId
                        && a.Id != currentAttempt.Id)
            .ToListAsync();

            foreach (var attempt in otherAttempts)
            {
                attempt.IsFinalAttempt = false;
            }

            currentAttempt.IsFinalAttempt = true;

            _context.CourseQuizEmployeeAnswerAttempts.UpdateRange(otherAttempts);
            _context.CourseQuizEmployeeAnswerAttempts.Update(currentAttempt);

            await _context.SaveChangesAsync();
            return true;
        }

        /// <summary>
        /// Returns one attempt with its answers and quiz questions, following the same rule that
        /// answer keys are loaded only when it is not Draft. An unknown id throws
        /// KeyNotFoundException.
        /// </summary>
        public async Task<CourseQuizEmployeeAnswerAttemptDTO?> GetQuizAttemptByIdAsync(int attemptId)
        {
            var query = _context.CourseQuizEmployeeAnswerAttempts
            .Include(a => a.Answers)
            .Include(a => a.CourseQuiz)
            .ThenInclude(q => q.Questions);

            var attempt = await query.FirstOrDefaultAsync(a => a.Id == attemptId);

            if (attempt != null && attempt.Status != AttemptStatus.Draft)
            {
                foreach (var question in attempt.CourseQuiz.Questions)
                {
                    await _context.Entry(question).Reference(q => q.QuizAnswer).LoadAsync();
                }
            }

            if (attempt == null)
            {
                throw new KeyNotFoundException($"Không tìm thấy lần làm bài {attemptId}");
            }
            return _mapper.Map<CourseQuizEmployeeAnswerAttemptDTO>(attempt);
        }

        /// <summary>
        /// Upserts answers keyed by question id. For example, with a saved answer for question 5
        /// and DTOs for 5 and 6, the answer to 5 is overwritten and one for 6 is added. A null
        /// answer list is stored as empty. The attempt is set to Draft regardless of its earlier
        /// status.
        /// </summary>
        public async Task<string> DraftQuizAttemptAsync(int attemptId, List<CreateCourseQuizEmployeeAnswerDTO> answerDtos)
        {
            var attempt = await _context.CourseQuizEmployeeAnswerAttempts
                .Include(a => a.Answers)
                .FirstOrDefaultAsync(a => a.Id == attemptId) ?? throw new KeyNotFoundException($"Không tìm thấy lần làm bài {attemptId}");

            // ToDictionary throws if the attempt already holds two answers for the same question,
            // so this relies on having at most one answer per question.
            var existingAnswers = attempt.Answers.ToDictionary(a => a.QuizQuestionId);

            foreach (var dto in answerDtos)
            {
                if (existingAnswers.TryGetValue(dto.QuizQuestionId, out var existingAnswer))
                {
                    existingAnswer.Answers = dto.Answers?.ToList() ?? [];
                }
                else
                {
                    attempt.Answers.Add(new CourseQuizEmployeeAnswer
                    {
                        CourseQuizEmployeeAnswerAttemptId = attempt.Id,
                        QuizQuestionId = dto.QuizQuestionId,
                        Answers = dto.Answers?.ToList() ?? []
                    });
                }
            }

            attempt.Status = AttemptStatus.Draft;

            await _context.SaveChangesAsync();
            return "Lưu nháp thành công.";
        }

        /// <summary>
        /// Upserts answers keyed by answer id rather than question id: a DTO whose id matches no
        /// existing answer is added as new. The attempt is then made final without changing its
        /// status or score.
        /// </summary>
        public async Task<CourseQuizEmployeeAnswerAttemptDTO> UpdateQuizAttemptAsync(int attemptId, UpdateCourseQuizEmployeeAnswerAttemptDTO answerAttemptDto)
        {
            var attempt = await _context.CourseQuizEmployeeAnswerAttempts
                .Include(a => a.Answers)
                .FirstOrDefaultAsync(a => a.Id == attemptId) ?? throw new KeyNotFoundException($"Không tìm thấy lần làm bài {attemptId}");

            foreach (var answerDto in answerAttemptDto.Answers)
            {
                var existingAnswer = attempt.Answers.FirstOrDefault(a => a.Id == answerDto.Id);
                if (existingAnswer != null)
                {
                    _mapper.Map(answerDto, existingAnswer);
                }
                else
                {
                    var newAnswer = _mapper.Map<CourseQuizEmployeeAnswer>(answerDto);
                    newAnswer.CourseQuizEmployeeAnswerAttemptId = attempt.Id;
                    attempt.Answers.Add(newAnswer);
                }
            }

            // The employee's other attempts at this quiz stop being final.
            await _context.CourseQuizEmployeeAnswerAttempts
                .Where(a => a.EmployeeId == attempt.EmployeeId && a.CourseQuizId == attempt.CourseQuizId && a.Id != attempt.Id)
                .ForEachAsync(a => a.IsFinalAttempt = false);
            attempt.IsFinalAttempt = true;

            await _context.SaveChangesAsync();
            return _mapper.Map<CourseQuizEmployeeAnswerAttemptDTO>(attempt);
        }

        /// <summary>
        /// Grades an attempt inside a transaction. It clears the final flag on the employee's other
        /// attempts at the quiz, scores each answered question all-or-nothing, stores the total,
        /// and marks the attempt final and Submitted. It then refreshes the employee's course
        /// record. Any exception rolls back every change, including the grades.
        /// </summary>
        public async Task<string> SubmitQuizAttemptAsync(int attemptId)
        {
            using var tx = await _context.Database.BeginTransactionAsync();
            try
            {
                var attempt = await _context.CourseQuizEmployeeAnswerAttempts
                    .Include(a => a.Answers)
                    .Include(a => a.CourseQuiz).ThenInclude(q => q.Questions).ThenInclude(q => q.QuizAnswer)
                    .FirstOrDefaultAsync(a => a.Id == attemptId) ?? throw new KeyNotFoundException($"Không tìm thấy lần làm bài {attemptId}");

                // This query also matches the current attempt when it is already final. Its flag
                // is set back to true further down.
                var attemptsOtherThanCurrent = await _context.CourseQuizEmployeeAnswerAttempts
                    .Where(a => a.CourseQuizId == attempt.CourseQuizId
                                && a.EmployeeId == attempt.EmployeeId
                                && a.IsFinalAttempt)
                    .ToListAsync();
                foreach (var a in attemptsOtherThanCurrent)
                {
                    a.IsFinalAttempt = false;
                    _context.Update(a);
                }

                // totalScore starts at 0 and accumulates the awarded score of each question.
                decimal? totalScore = 0;

                foreach (var question in attempt.CourseQuiz.Questions)
                {
                    var answer = attempt.Answers.FirstOrDefault(a => a.QuizQuestionId == question.Id);
                    var rightAnswer = question.QuizAnswer;

                    // A question with no answer or no key adds nothing, and its answer score is
                    // left unchanged.
                    if (answer == null || rightAnswer == null)
                        continue;

                    decimal? maxScore = rightAnswer.Score;

                    // Both lists are trimmed and blank entries are dropped. After lowercasing, " A
                    // " given therefore matches "a" expected.
                    var rightList = (rightAnswer.CorrectAnswers ?? [])
                        .Select(s => (s ?? "").Trim())
                        .Where(s => s.Length > 0)
                        .ToList();

                    var givenList = (answer.Answers ?? [])
                        .Select(s => (s ?? "").Trim())
                        .Where(s => s.Length > 0)
                        .ToList();

                    bool awardFull = false;

                    switch (question.QuizType)
                    {
                        case QuizType.SingleChoice:
                        case QuizType.MultipleChoice:
                            // Choice questions are compared as case-insensitive, order-insensitive
                            // lists. The counts must match, so choosing an extra option scores 0.
                            // For example, given [b, A] against key [a, b] earns full marks.
                            if (givenList.Count == rightList.Count)
                            {
                                var sortedGiven = givenList
                                    .Select(x => x.ToLowerInvariant())
                                    .OrderBy(x => x);
                                var sortedRight = rightList
                                    .Select(x => x.ToLowerInvariant())
                                    .OrderBy(x => x);
                                awardFull = sortedGiven.SequenceEqual(sortedRight);
                            }
                            break;

                        case QuizType.FillBlanks:
                            // Blanks are compared position by position, ignoring case. For
                            // example, [Paris, rome] against [paris, Rome] earns full marks, but
                            // swapping the two scores 0. Because empty blanks were dropped
                            // earlier, leaving one blank empty changes the count and scores 0.
                            if (givenList.Count == rightList.Count)
                            {
                                awardFull = true;

                                for (int bi = 0; bi < givenList.Count; bi++)
                                {
                                    if (!string.Equals(givenList[bi], rightList[bi], StringComparison.OrdinalIgnoreCase))
                                    {
                                        awardFull = false;
                                        break;
                                    }
                                }
                            }
                            break;

                        // Any other question type always scores 0.
                        default:
                            awardFull = false;
                            break;
                    }

                    // Credit is all or nothing: the key's full Score, or 0.
                    var awarded = awardFull ? maxScore : 0m;
                    answer.Score = awarded;
                    totalScore += awarded;
                }

                attempt.Score = totalScore;
                // The employee's other attempts at this quiz stop being final.
                await _context.CourseQuizEmployeeAnswerAttempts
                    .Where(a => a.EmployeeId == attempt.EmployeeId && a.CourseQuizId == attempt.CourseQuizId && a.Id != attempt.Id)
                    .ForEachAsync(a => a.IsFinalAttempt = false);
                attempt.IsFinalAttempt = true;
                attempt.Status = AttemptStatus.Submitted;

                _context.Update(attempt);
                // Saving before the course score is computed means the new answer scores are in
                // the database when CalculateCourseScoreAsync queries the attempts.
                await _context.SaveChangesAsync();

                // Resolves the course id through the chain quiz, lesson, section.
                int quizLesson = await _context.CourseQuizEmployeeAnswerAttempts
                    .Where(a => a.Id == attemptId)
                    .Select(a => a.CourseQuiz.CourseLesson.Section.CourseId)
                    .FirstAsync();

                // The course record is updated inside the same transaction, so a failure there
                // also rolls back the grading.
                var avgScore = await CalculateCourseScoreAsync(quizLesson, attempt.EmployeeId);

                await tx.CommitAsync();
                return "Nộp bài thành công.";
            }
            catch
            {
                await tx.RollbackAsync();
                throw;
            }
        }

        /// <summary>
        /// Upserts answers keyed by answer id, the same way UpdateQuizAttemptAsync does, but leaves
        /// the final flags, status and score untouched.
        /// </summary>
        public async Task<string> UpdateQuizAnswerAsync(int attemptId, List<UpdateCourseQuizEmployeeAnswerDTO> newAnswerDtos)
        {
            var attempt = await _context.CourseQuizEmployeeAnswerAttempts
                .Include(a => a.Answers)
                .FirstOrDefaultAsync(a => a.Id == attemptId) ?? throw new KeyNotFoundException($"Không tìm thấy lần làm bài {attemptId}");

            foreach (var dto in newAnswerDtos)
            {
                var existingAnswer = attempt.Answers.FirstOrDefault(a => a.Id == dto.Id);
                if (existingAnswer != null)
                {
                    _mapper.Map(dto, existingAnswer);
                }
                else
                {
                    var newAnswer = _mapper.Map<CourseQuizEmployeeAnswer>(dto);
                    newAnswer.CourseQuizEmployeeAnswerAttemptId = attempt.Id;
                    attempt.Answers.Add(newAnswer);
                }
            }

            await _context.SaveChangesAsync();
            return "Cập nhật câu trả lời thành công.";
        }

        /// <summary>
        /// The course score is the sum, over quizzes the employee has attempted, of the best
        /// attempt total, divided by the number of quizzes in the course, so unattempted quizzes
        /// count as 0. For example, with 3 quizzes and best totals of 8 and 6 on two of them, the
        /// average is 14 / 3 ≈ 4.67 and progress is about 66.67. It returns 0 when the course has
        /// no quizzes or the employee has no attempts.
        /// </summary>
        private async Task<decimal> CalculateCourseScoreAsync(int courseId, int employeeId)
        {
            // 1. Lấy tất cả quiz trong course
            var quizIds = await _context.CourseQuizzes
                .Where(q => q.CourseLesson.Section.CourseId == courseId)
                .Select(q => q.Id)
                .ToListAsync();

            if (!quizIds.Any()) return 0;

            // 2. Lấy tất cả attempts của employee cho các quiz này
            var attempts = await _context.CourseQuizEmployeeAnswerAttempts
                .Include(a => a.Answers)
                .Where(a => quizIds.Contains(a.CourseQuizId) && a.EmployeeId == employeeId)
                .ToListAsync();

            if (!attempts.Any()) return 0;

            // 3. Tính điểm mỗi quiz = max score trong các attempt
            var groupedByQuiz = attempts
                .GroupBy(a => a.CourseQuizId);

            decimal totalScore = 0;

            foreach (var quizGroup in groupedByQuiz)
            {
                // An attempt's total is the Sum of its answer scores, which skips null scores.
                // Attempts count whatever their Status.
                var maxScoreInQuiz = quizGroup.Select(at => at.Answers.Sum(ans => ans.Score)).DefaultIfEmpty(0).Max() ?? 0;

                totalScore += maxScoreInQuiz;
            }

            // 4. Tính điểm trung bình
            decimal avgScore = totalScore / quizIds.Count;

            var courseEmployee = await _context.CourseEmployees
            .FirstOrDefaultAsync(ce => ce.CourseId == courseId && ce.EmployeeId == employeeId);
            // An employee not assigned to the course, such as its creator, has no record to update.
            if (courseEmployee == null) return avgScore;

            // The course counts as completed only once every quiz has at least one attempt. In
            // that case the score is stored and Progress is left as it was.
            if (groupedByQuiz.Count() == quizIds.Count)
            {
                courseEmployee.IsCompleted = true;
                courseEmployee.Score = (decimal)avgScore;
                _context.CourseEmployees.Update(courseEmployee);
                await _context.SaveChangesAsync();
            }
            else
            {
                // Casting to decimal before dividing avoids integer division, so 2 of 3 quizzes
                // gives 66.666… instead of 0.
                courseEmployee.Progress = (decimal)groupedByQuiz.Count() / quizIds.Count * 100;
                await _context.SaveChangesAsync();
            }

            return avgScore;
        }

        /// <summary>
        /// Stores the sum of the course's quiz maximums as the course MaxScore and saves it right
        /// away.
        /// </summary>
        private async Task RecalculateCourseScoreAsync(InternalCourse course)
        {
            var maxScore = await CalculateQuizMaxScores(course.Id);
            course.MaxScore = maxScore;
            _context.InternalCourses.Update(course);
            await _context.SaveChangesAsync();
        }

        /// <summary>
        /// Sets each quiz's MaxScore to the sum of its answer-key scores and saves those values
        /// before returning the course total. For example, questions keyed 2 and 3 plus one with no
        /// key give 5.
        /// </summary>
        private async Task<decimal> CalculateQuizMaxScores(int courseId)
        {
            decimal totalMaxScore = 0;

            var quizzes = await _context.CourseQuizzes
            .Where(q => q.CourseLesson.Section.CourseId == courseId)
            .Include(q => q.Questions)
                .ThenInclude(q => q.QuizAnswer)
            .ToListAsync();

            foreach (var quiz in quizzes)
            {
                // A question without a key, or a key whose Score is null, contributes 0.
                quiz.MaxScore = quiz.Questions.Sum(q => q.QuizAnswer?.Score ?? 0);
                totalMaxScore += quiz.MaxScore;
            }

            // The quiz maximums are saved here, separately from the course MaxScore that the
            // caller saves afterwards.
            _context.UpdateRange(quizzes);
            await _context.SaveChangesAsync();

            return totalMaxScore;
        }
    }
}
