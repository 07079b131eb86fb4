/*
 * The minimal response contract: callers only learn whether it has errors.
 */
namespace ZenneNor.Public.Ajax
{
    public interface IAJAXResponse
    {
        bool HasErrors
        {
            get;
        }
    }
}
