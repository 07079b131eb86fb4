/*
 * Suppresses an ErrorRequest whose error code equals the configured code, but only when the error
 * repository already holds an error whose message contains that code. The first occurrence
 * therefore still runs, and repeats are ignored while that stored error remains.
 */
using System.Linq;
using ZenneNor.CyleVel.Core.Error;
using ZenneNor.CyleVel.DAL;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class IgnoreRepeatingError : IIgnoreRequestDefinition  
    {
        private readonly string errorCode;

        public IgnoreRepeatingError(string errorCode)
        {
            this.errorCode = errorCode;
        }

        /// <summary>
        /// Scans every stored error and stops at the first message containing the code. The match
        /// is case-sensitive and may appear anywhere in the message.
        /// </summary>
        private bool ErrorExists() 
        {
            CyleVelSynchronizationErrorData result = null;

            foreach (var error in IocContainer.Get<ICyleVelSynchronizationErrorRepository>().GetAll()) 
            {
                if (error.Message.Contains(errorCode))
                {
                    result = error;
                    break;
                }
            }

            return result != null;
        }

        public bool Ignored(IRequest request)
        {
            var req = request as ErrorRequest;

            // The cheap type and code checks come first, so the repository is only queried for
            // matching ErrorRequests.
            if (req != null && req.OxError != null && req.OxError.Code == errorCode && ErrorExists())
            {
                return true;
            }
            return false;
        }
    }
}
