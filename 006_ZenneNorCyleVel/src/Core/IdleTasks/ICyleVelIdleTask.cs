/*
 * Contract with a single parameterless void Execute method.
 */
namespace ZenneNor.CyleVel.Core.IdleTasks
{
    public interface ICyleVelIdleTask
    {
        void Execute();
    }
}
