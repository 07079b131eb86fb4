using System;

namespace RegOxShellExW
{
    /// <summary>
    /// Represents an exception in regsvr32.
    /// </summary>
    internal class Regsvr32Exception : Exception
    {
        /// <summary>
        /// Initializes an new instance of the <see cref="Regsvr32Exception"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <example>
        /// throw new Regsvr32Exception("Some error happened")
        /// {
        ///     RegSvrErrorId = $regsvr32.exe ExitCode
        /// };
        /// </example>
        public Regsvr32Exception(string message) : base(message) { }

        /// <summary>
        /// Gets or sets the regsvr32.exe ExitCode.
        /// </summary>
        public int RegSvrErrorId { get; set; }
    }
}
