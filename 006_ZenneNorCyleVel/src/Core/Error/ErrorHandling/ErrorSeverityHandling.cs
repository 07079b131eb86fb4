/*
 * Returns the first given error whose Severity strictly exceeds 5000, scanning in argument order;
 * an error at exactly 5000, or an empty list, gives null.
 */
namespace ZenneNor.CyleVel.Core.Error.ErrorHandling
{
    public class ErrorSeverityHandling : IErrorSeverityHandling
    {
        public const int ThresholdValue = 5000;

        public AbstractSynchronizationError CheckSeverity(params AbstractSynchronizationError[] errors)
        {
            foreach (var error in errors)
            {
                if (error.ErrorData.Severity > ThresholdValue)
                {
                    return error;
                }
            }
            return null;
        }
    }
}
