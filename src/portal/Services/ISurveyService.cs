/*
 * Extends the generic survey contract with submitting a response from form data and ending a
 * survey by id, each reporting success as a bool.
 */
using portal.DTOs;
using portal.Models;

namespace portal.Services;

public interface ISurveyService : IBaseService<Survey, SurveyDTO, SurveyCreateDTO, SurveyUpdateDTO, SurveyFilterDTO>
{
    Task<bool> SendSurveyResponseAsync(SurveyResponseFormDataDTO responseDto);

    Task<bool> EndingSurveyAsync(int surveyId);
}
