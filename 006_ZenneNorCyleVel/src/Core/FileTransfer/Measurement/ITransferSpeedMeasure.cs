/*
 * Contract for two settable doubles: current and average bytes per second.
 */
namespace ZenneNor.CyleVel.Core.FileTransfer.Measurement
{
    public interface ITransferSpeedMeasure
    {
        double BytesPerSecond { get; set; }

        double AverageBytesPerSecond { get; set; }
    }
}
