/*
 * Lesson content kinds: Video (0, the default) or Article (1).
 */
namespace portal.Enums
{
    public enum LessonType
    {
        Video,
        Article
    }
}
