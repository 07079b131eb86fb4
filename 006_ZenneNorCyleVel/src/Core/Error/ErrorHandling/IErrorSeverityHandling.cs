/*
 * Declares one method that takes any number of errors and returns a single
 * AbstractSynchronizationError.
 */
namespace ZenneNor.CyleVel.Core.Error.ErrorHandling
{
    public interface IErrorSeverityHandling
    {
        AbstractSynchronizationError CheckSeverity(params AbstractSynchronizationError[] errors);
    }
}
