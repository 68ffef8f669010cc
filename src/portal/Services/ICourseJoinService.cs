/*
 * Declares an empty class with only a parameterless constructor.
 */
namespace portal.Services
{
    public class ICourseJoinService
    {
        public ICourseJoinService() { }
    }
}
