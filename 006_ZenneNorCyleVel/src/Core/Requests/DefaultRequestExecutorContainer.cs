/*
 * Holds a fixed set of two request executors, one recursive and one accumulated, and hands them
 * out by type.
 */
using System.Collections.Generic;

namespace ZenneNor.CyleVel.Core.Requests
{
    internal class DefaultRequestExecutorContainer : IRequestExecutorContainer
    {
        #region Fields

        private readonly List<IRequestExecutor> executors;

        #endregion

        #region Public Constructors

        public DefaultRequestExecutorContainer()
        {
            this.executors = new List<IRequestExecutor> {new RecursiveRequestExecutor(), new AccumulatedRequestExecutor()};
        }

        #endregion

        public IEnumerable<IRequestExecutor> Executors => this.executors;

        /// <summary>
        /// The recursive executor is the default.
        /// </summary>
        public IRequestExecutor Default => this.GetExecutor<RecursiveRequestExecutor>();

        public IRequestExecutor GetExecutor<T>()
            where T : IRequestExecutor
        {
            // Returns the first executor in list order that is a T, so a subtype also matches, or
            // null when none does.
            return this.executors.Find(e => e is T);
        }
    }
}
