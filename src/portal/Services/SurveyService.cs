/*
 * Adds survey workflows on top of the generic CRUD base: creating, reading with answer statistics,
 * editing, deleting, answering and closing. A survey moves from Draft to Active to Completed.
 * CreateAsync stores Draft, UpdateAsync can switch Draft to Active, EndingSurveyAsync switches
 * Active to Completed, and edits and deletes are refused once a survey has left Draft. Recipients
 * become SurveyEmployee rows that merge explicit employee ids with the members of the chosen
 * groups. The current user context supplies the sender when a survey is created and the respondent
 * when it is answered.
 */
using AutoMapper;
using Microsoft.EntityFrameworkCore;
using portal.DTOs;
using portal.Db;
using portal.Models;

namespace portal.Services;

public class SurveyService : BaseService<Survey, SurveyDTO, SurveyCreateDTO, SurveyUpdateDTO , SurveyFilterDTO>, ISurveyService
{
    private readonly ICurrentUserContext _userContext;

    public SurveyService(ApplicationDbContext context, IMapper mapper, ILogger<SurveyService> logger, ICurrentUserContext userContext) : base(context, mapper, logger)
    {
        _userContext = userContext;
    }

    /// <summary>
    /// Any failure before commit rolls back, is logged and is rethrown. Recipients merge without
    /// duplicates, so RecipientIds [3, 5] plus group members [5, 8] become [3, 5, 8].
    /// </summary>
    public override async Task<SurveyDTO> CreateAsync(SurveyCreateDTO dto)
    {
        // Áp dụng giao dịch để đảm bảo tính nhất quán của dữ liệu
        await using var transaction = await _context.Database.BeginTransactionAsync();

        try
        {
            // Ghi danh sách IDs gộp
            var groupRecipientIds = _context.EmployeeGroups
                .Where(eg => dto.GroupIds.Contains(eg.GroupId))
                .Select(eg => eg.EmployeeId)
                .Distinct();

            // Chuyển danh sách nhân viên từ nhóm vào RecipientIds
            dto.RecipientIds = dto.RecipientIds
                .Concat(await groupRecipientIds.ToListAsync())
                .Distinct()
                .ToList();

            // Ánh xạ DTO thành Survey
            dto.SenderId = _userContext.EmployeeId;
            // SenderId is overwritten before mapping, so a caller-supplied sender is ignored, and
            // the status is forced to Draft after mapping.
            var survey = _mapper.Map<Survey>(dto);
            survey.Status = SurveyStatus.Draft;

            // Thêm vào DbContext & lưu DB
            _context.Surveys.Add(survey);
            await _context.SaveChangesAsync();

            await transaction.CommitAsync();

            return _mapper.Map<SurveyDTO>(survey);
        }
        catch (Exception ex)
        {
            // A bare throw keeps the original stack trace after the rollback.
            await transaction.RollbackAsync();
            _logger.LogError(ex, "Lỗi khi tạo Survey.");
            throw;
        }
    }

    public override async Task<PagedResponse<SurveyDTO>> GetAllAsync(SurveyFilterDTO filter)
    {
        return await base.GetAllAsync(filter);
    }

    public override async Task<SurveyDTO?> GetByIdAsync(int id)
    {
        // Loads the sender, the recipients with their employees, and the questions with all their
        // responses in one read-only query.
        var query = _dbSet
            .Include(s => s.Sender)
            .Include(s => s.Recipients)
                .ThenInclude(r => r.Employee)
            .Include(s => s.Questions)
                .ThenInclude(q => q.SurveyResponses)
            .AsNoTracking();

        var entity = await query.FirstOrDefaultAsync(e => e.Id == id);
        if (entity == null) return null;

        var dto = _mapper.Map<SurveyDTO>(entity);

        // Calculate analytics
        foreach (var question in dto.Questions)
        {
            if ((question.QuestionType == SurveyQuestionType.MultipleChoice || question.QuestionType == SurveyQuestionType.SingleChoice) && question.Options.Any())
            {
                // The denominator counts response records, not selected choices, so
                // multiple-choice percentages can add up to more than 100.
                var totalResponses = question.SurveyResponses.Count;
                if (totalResponses > 0)
                {
                    var optionCounts = new int[question.Options.Count];
                    foreach (var response in question.SurveyResponses)
                    {
                        foreach (var choice in response.Responses)
                        {
                            // Each choice is read first as a zero-based option index, then matched
                            // against the option text ignoring case, and values matching neither
                            // are skipped. With options ["Yes","No"] and responses ["1"] and
                            // ["yes"], the counts are [1,1].
                            if (int.TryParse(choice?.ToString(), out int cIdx) && cIdx >= 0 && cIdx < optionCounts.Length)
                            {
                                optionCounts[cIdx]++;
                            }
                            else
                            {
                                int textIdx = question.Options.FindIndex(o => string.Equals(o, choice, StringComparison.OrdinalIgnoreCase));
                                if (textIdx >= 0)
                                {
                                    optionCounts[textIdx]++;
                                }
                            }
                        }
                    }
                    // Continuing that example, 1 of 2 responses gives 50.00 for each option,
                    // rounded to two decimals.
                    question.PercentageOptions = optionCounts.Select(count => totalResponses > 0 ? Math.Round((decimal)count / totalResponses * 100, 2) : 0).ToList();
                }
                else
                {
                    // With no responses, one zero per option keeps the list aligned with Options.
                    question.PercentageOptions = question.Options.Select(_ => 0m).ToList();
                }
            }
            else if (question.QuestionType == SurveyQuestionType.Text)
            {
                // Text answers from all respondents are flattened into one list with blank entries
                // dropped.
                question.AllTextResponses = question.SurveyResponses
                    .SelectMany(r => r.Responses)
                    .Where(text => !string.IsNullOrWhiteSpace(text))
                    .Select(text => text.ToString()!)
                    .ToList();
            }
        }

        return dto;
    }

    public override async Task<bool> DeleteAsync(int id)
    {
        // Returns false for an unknown id but throws for a survey that has left Draft, so callers
        // can tell the two cases apart.
        var entity = await _dbSet.FindAsync(id);
        if (entity == null) return false;

        if (entity.Status != SurveyStatus.Draft)
            throw new InvalidOperationException("Only surveys in Draft status can be deleted.");

        _dbSet.Remove(entity);
        await _context.SaveChangesAsync();
        return true;
    }



    /// <summary>
    /// The checks run in this order: the survey exists, the caller is a recipient, the caller has
    /// not already answered, and the survey is Active. An answer that names a question outside this
    /// survey throws before the save, so this call stores nothing.
    /// </summary>
    public async Task<bool> SendSurveyResponseAsync(SurveyResponseFormDataDTO responseDto)
    {
        var empId = _userContext.EmployeeId;
    
        var survey = await _context.Surveys
            .Include(s => s.Questions)
            .Include(s => s.Recipients)
            .FirstOrDefaultAsync(s => s.Id == responseDto.SurveyId) ?? throw new InvalidOperationException("Survey not found.");

        var recipient = survey.Recipients.FirstOrDefault(r => r.EmployeeId == empId) ?? throw new InvalidOperationException("Đơn vị không có quyền làm khảo sát này. ");
    
        if (recipient.IsCompleted)
                throw new InvalidOperationException("Đã làm khảo sát, không thể làm lại.");
    
        if (survey.Status != SurveyStatus.Active)
            throw new InvalidOperationException("Chỉ có thể gửi phản hồi cho khảo sát đang hoạt động.");

        foreach (var resp in responseDto.Responses)
        {
            var question = survey.Questions.FirstOrDefault(q => q.Id == resp.SurveyQuestionId) 
                           ?? throw new InvalidOperationException("Không tìm thấy Khảo sát.");
            
            var surveyResponse = new SurveyResponse
            {
                SurveyQuestionId = question.Id,
                EmployeeId = empId,
                Responses = resp.Responses
            };
            // The same instance goes into the navigation collection and the DbSet, so it is
            // tracked once and inserted once.
            question.SurveyResponses.Add(surveyResponse);
            await _context.SurveyResponses.AddAsync(surveyResponse);
        }
    
        var surveyRecipient = survey.Recipients.Where(r => r.EmployeeId == empId).FirstOrDefault();
        // The completed flag is saved together with the responses, and it is what blocks a second
        // submission.
        surveyRecipient.IsCompleted = true;

        await _context.SaveChangesAsync();
        return true;
    }


    /// <summary>
    /// When dto.Status is Active, only the status changes and every other field of the DTO is
    /// ignored. Otherwise the survey's questions and recipients are rebuilt in full.
    /// </summary>
    public override async Task<SurveyDTO> UpdateAsync(int id, SurveyUpdateDTO dto)
    {
        var entity = await _dbSet
            .Include(s => s.Questions)
            .Include(s => s.Recipients)
            .FirstOrDefaultAsync(s => s.Id == id) ?? throw new InvalidOperationException("Không thấy khảo sát.");

        if (entity.Status != SurveyStatus.Draft)
            throw new InvalidOperationException("Chỉ có thể cập nhật khảo sát ở trạng thái Nháp.");
            
        if (dto.Status == SurveyStatus.Active)
        {
            entity.Status = SurveyStatus.Active;
        }
        else
        {
            // Xoá List<Question> cũ
            if (entity.Questions?.Count > 0)
                _context.RemoveRange(entity.Questions);

            // Questions are replaced, not merged, so the old question rows are removed and new
            // ones are built. A null Options list becomes empty.
            entity.Questions = dto.Questions?.Select(q => new SurveyQuestion
            {
                QuestionType = q.QuestionType,
                Text = q.Text,
                Options = q.Options ?? new List<string>()
            }).ToList() ?? new List<SurveyQuestion>();

            // Cập nhật Name & Description nếu được cấp
            if (!string.IsNullOrWhiteSpace(dto.Name))
                entity.Name = dto.Name;
            // As with Name, a blank Description keeps the stored value.
            if (!string.IsNullOrWhiteSpace(dto.Description))
                entity.Description = dto.Description;
            entity.UpdatedAt = DateTime.UtcNow;

            // Cập nhật Recipients
            var allEmployeeIds = new List<int>();

            // Ghi danh sách IDs gộp
            if (dto.GroupIds?.Count > 0)
            {
                // Group members are combined with the explicit ids and then de-duplicated, so
                // groups [4, 4, 7] and RecipientIds [7, 9] give [4, 7, 9].
                var groupRecipientIds = await _context.EmployeeGroups
                    .Where(eg => dto.GroupIds.Contains(eg.GroupId))
                    .Select(eg => eg.EmployeeId)
                    .ToListAsync();

                allEmployeeIds.AddRange(groupRecipientIds);
            }

            // Thêm các ID được chỉ định riêng lẻ
            if (dto.RecipientIds?.Count > 0)
            {
                allEmployeeIds.AddRange(dto.RecipientIds);
            }

            // Loại bỏ các ID trùng lặp
            allEmployeeIds = allEmployeeIds.Distinct().ToList();

            // Xoá các người nhận hiện tại cho khảo sát này
            if (entity.Recipients?.Count > 0)
            {
                // The old recipient rows and their IsCompleted flags are removed, and each new row
                // has no deadline.
                _context.RemoveRange(entity.Recipients);
            }

            // Thêm danh sách người nhận
            entity.Recipients = allEmployeeIds.Select(empId => new SurveyEmployee
            {
                SurveyId = entity.Id,
                EmployeeId = empId,
                Deadline = null
            }).ToList();
        }

        await _context.SaveChangesAsync();

        return _mapper.Map<SurveyDTO>(entity);
    }

    public async Task<bool> EndingSurveyAsync(int surveyId)
    {
        // Only Active surveys can be closed, so a Draft survey cannot become Completed directly.
        var survey = _context.Surveys.Find(surveyId) ?? throw new InvalidOperationException("Không tìm thấy khảo sát.");

        if (survey.Status != SurveyStatus.Active)
            throw new InvalidOperationException("Chỉ có thể kết thúc khảo sát đang hoạt động.");

        survey.Status = SurveyStatus.Completed;
        // Update marks the whole entity as modified, so every column is written.
        _context.Surveys.Update(survey);
        await _context.SaveChangesAsync();
        return true;
    }
}
