/*
 * Task priority codes from None, which is 0 and the default, to High.
 */
namespace ZenneNor.Public.Ajax.Tasks
{
    public enum Priority {
        None = 0,
        Low = 1,
        Medium = 2,
        High = 3
    }
}
