/*
 * Runs a quota check for one root folder, using whichever quota strategy is registered in the IoC
 * container.
 */
using System.Collections.Generic;
using ZenneNor.CyleVel.Core.FileSystem;
using ZenneNor.CyleVel.Core.RemoteSettings.Quota;
using ZenneNor.CyleVel.IoC;

namespace ZenneNor.CyleVel.Core.Requests
{
    public class CheckQuotaRequest : IRequest
    {
        #region Fields

        private readonly FolderMapping rootFolder;

        #endregion

        #region Public Constructors

        public CheckQuotaRequest(FolderMapping rootFolder)
        {
            this.rootFolder = rootFolder;
        }

        #endregion

        #region Implementation of IRequest

        public IList<IRequest> Execute()
        {
            QuotaAccess.CheckQuotaForStrategy(rootFolder, IocContainer.Get<ICheckQuotaStrategy>());
            // Returns null rather than an empty list of follow-up requests, unlike the acknowledge
            // requests.
            return null;
        }

        public FolderMapping RootFolder
        {
            get
            {
                return rootFolder;
            }
        }

        #endregion

        #region Implementation of IOptimizableRequest

        public bool Optimized { get; set; }

        #endregion
    }
}
