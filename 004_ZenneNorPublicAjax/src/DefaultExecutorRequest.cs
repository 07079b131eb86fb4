/*
 * Gives every request type one shared, static Executor built on the default settings.
 */
namespace ZenneNor.Public.Ajax
{
    public abstract class DefaultExecutorRequest
    {
        protected DefaultExecutorRequest()
        {
        }

        protected static Executor DefaultExecutor = new Executor();
    }
}
