/*
 * Contract that pairs a settable TimeSpan with a read-only string.
 */
using System;

namespace ZenneNor.CyleVel.Core.FileTransfer.Measurement
{
    public interface IRemainingTimeMeasurement
    {
        TimeSpan TimeRemaining { get; set; }

        string AppropriatedString { get; }
    }
}
