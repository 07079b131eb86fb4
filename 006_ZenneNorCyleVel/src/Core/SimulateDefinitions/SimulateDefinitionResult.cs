namespace ZenneNor.CyleVel.Core.SimulateDefinitions
{
    public class SimulateDefinitionResult
    {
        /// <summary>
        /// True if the file/directory is supposed to be virtual
        /// </summary>
        public bool IsSimulated { get; set; }

        /// <summary>
        /// True, if the simulate definition can't be handle and the transaction
        /// has to be aborted.
        /// </summary>
        public bool RaiseError { get; set; }

        /// <summary>
        /// An optional message describing why the file is supposed to be virtual
        /// </summary>
        public string Message { get; set; }
    }
}
