/*
 * Carries a failed regsvr32 run's exit code in RegSvrErrorId, set after construction, so the
 * caller can return it as its own exit code.
 */
using System;

namespace RegOxShellEx
{
    /// <summary>
    /// Exception thrown while running Regsvr32UtilityRunner process, when we get an exit code from the process that there was an error
    /// </summary>
    class Regsvr32Exception : Exception    
    {
        public Regsvr32Exception(string message)
            : base(message)
        {
        }

        public int RegSvrErrorId { get; set; }
    }
}
