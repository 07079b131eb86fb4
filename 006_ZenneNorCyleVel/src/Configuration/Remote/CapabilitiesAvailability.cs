namespace ZenneNor.CyleVel.Configuration.Remote
{
    using Core.FileSystem;

    /// <summary>
    /// This class checks if CyleVel is available on the OX backend via capabilities.
    /// </summary>
    public class CapabilitiesAvailability : ICyleVelAvailability
    {
        public bool IsCyleVelAvailable(Account account)
        {
            return Capabilities.IsAvailable(account, "drive");
        }
    }
}
