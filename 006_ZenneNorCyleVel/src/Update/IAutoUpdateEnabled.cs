/*
 * Reports whether automatic updating is on; callers can only read it.
 */
namespace ZenneNor.CyleVel.Update
{
    public interface IAutoUpdateEnabled
    {
        bool IsAutoUpdateEnabled { get; }
    }
}
