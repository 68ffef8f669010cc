/// <summary>
/// Survey lifecycle states; Draft is 0, so it is the default value.
/// </summary>
public enum SurveyStatus
{
    Draft,
    Active,
    Archived,
    Completed
}
