/*
 * Quiz question formats: MultipleChoices (0), TrueFalseNG (1) and FillBlanks (2).
 */
namespace portal.Enums
{
    public enum QuizType
    {
        MultipleChoices,
        TrueFalseNG,
        FillBlanks
    }
}
