/*
 * Describes how one kind of synchronization error is handled. A rule matches by the error's exact
 * runtime type and a match value, carries retry, delay, warning and persistence settings, and is
 * ordered by Priority.
 */
using System;

namespace ZenneNor.CyleVel.Core.Error.ErrorHandling
{
    public class ErrorHandlingRule : IComparable
    {
        public ErrorHandlingRule()
        {
            // Severity starts at the default from CyleVelSynchronizationErrorData, and
            // PersistError starts as true.
            ErrorSeverity = CyleVelSynchronizationErrorData.DefaultSeverity;
        }

        public string SynchronizationErrorClassTypeName { get; set; }
        public int Priority { get; set; }
        public StopOnError StopSynchronization { get; set; }
        public bool Retry { get; set; }
        public int MaxRetry { get; set; }
        public bool InstantRetryOnFirstAttempt { get; set; }
        public long DelayTime { get; set; }
        public float DelayTimeIncreaseFactor { get; set; }
        public WarnOnError WarnUser { get; set; }
        public bool PersistError { get; set; } = true;
        public object MatchValue { get; set; }
        public ExecuteOnMatchDelegate MatchingExecuteFunction { get; set; }
        public int ErrorSeverity { get; set; }
        public string CustomErrorMessage { get; set; }

        public Type GetSynchronizationErrorType()
        {
            // Returns null when the name cannot be resolved, and MatchForError then never matches.
            return Type.GetType(SynchronizationErrorClassTypeName);
        }

        protected bool MatchAny()
        {
            // A match value whose text is "*" matches any error of the rule's type.
            return MatchValue?.ToString() == "*";
        }

        public bool MatchForError(AbstractSynchronizationError error)
        {
            var errorType = error.GetType();
            var ruleType = GetSynchronizationErrorType();
            // This is exact type equality, so a subclass of the rule's error type does not match.
            if (errorType == ruleType)
            {
                if (MatchAny())
                    return true;
                return MatchValue != null && error.MatchValue(MatchValue);
            }

            return false;
        }

        public int CompareTo(object obj)
        {
            // Any rule sorts after null, and comparing with an object that is not a rule throws.
            if (obj == null) return 1;

            var otherRule = obj as ErrorHandlingRule;
            if (otherRule != null)
                return Priority.CompareTo(otherRule.Priority);
            throw new ArgumentException("Object is not of type ErrorHandlingRule");
        }
    }
}
