namespace ZenneNor.CyleVel.Core.Requests
{
    public class FileToMove
    {
        /// <summary>
        /// The destination of move operation.
        /// </summary>
        public string NewDestination { get; set; }
        /// <summary>
        /// The item must be overwritten during the move operation.
        /// Overwiting deteminations are done on the remote servers side.
        /// </summary>
        public bool NeedsToBeOverWritten { get; set; }
        /// <summary>
        /// The item is allowed to be overwritten on the remote side.
        /// </summary>
        public bool AllowedToBeOverWritten { get; set; }
    }
}
