namespace Updater
{
    /// <summary>
    /// Implementations return 0 on success and a negative code on failure. App passes the result
    /// straight to Shutdown as the exit code.
    /// </summary>
    interface IUpdater
    {
        /// <summary>
        /// Update the drive application
        /// </summary>
        /// <param name="timeToWaitForInstall">Number of milliseconds before update installation.
        /// Add some delay is needed because we need to wait for the app to close. 
        /// If the delay is too small the update will possibly not work. The installation might fail because the updater is not fast enough.</param>
        /// <param name="driveExecutable">Path of the updated drive executable</param>
        /// <param name="installer">Path of the msi installer.</param>
        /// <param name="parameter">Additional installer parameters</param>
        int Update(int timeToWaitForInstall, string driveExecutable, string installer, string parameter);
    }
}
