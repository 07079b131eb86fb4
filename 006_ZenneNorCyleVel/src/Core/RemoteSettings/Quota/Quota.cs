/*
 * Holds a storage quota for one quota type. Callers set the limit and the used bytes, while the
 * free bytes, the rounded percentage used and the progress-bar brush are computed from those two
 * values each time they are read. The brush compares the percentage with a warning boundary taken
 * from the configuration that the IoC container resolves, so each read uses the current
 * configuration.
 */
using ZenneNor.CyleVel.Configuration;
using ZenneNor.CyleVel.IoC;
using ZenneNor.Public.Ajax.Drive;
using System;
using System.Windows.Media;

namespace ZenneNor.CyleVel.Core.RemoteSettings.Quota
{
    /// <summary>
    /// Class, representing a <see cref="QuotaType"/>.
    /// </summary>
    public class Quota
    {
        #region Constructor
        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="type">new <see cref="QuotaType"/>.</param>
        public Quota(QuotaType type)
        {
            Type = type;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets quota type.
        /// </summary>
        public QuotaType Type { get; private set; }

        /// <summary>
        /// Gets or sets quota limit in bytes.
        /// </summary>
        public long Limit { get; set; }

        /// <summary>
        /// Gets or sets quota used space in bytes.
        /// </summary>
        public long Used { get; set; }

        /// <summary>
        /// Gets quota free space in bytes.
        /// </summary>
        public long Available
        {
            // This is not clamped, so the result is negative when Used exceeds Limit.
            get => Limit - Used;
        }

        /// <summary>
        /// Gets quota used space in percent of total.
        /// </summary>
        public int UsedPercent
        {
            get
            {
                // A zero limit reports 0 percent instead of dividing by zero.
                if (Limit == 0)
                {
                    return 0;
                }

                // Float division keeps the fraction, and halves round up. For example, Used 1 and
                // Limit 8 give 12.5, which becomes 13.
                return (int)Math.Round(Used / (float)Limit * 100, MidpointRounding.AwayFromZero);
            }
        }

        /// <summary>
        /// Gets color for a progress bar.
        /// </summary>
        public Brush Color
        {
            get
            {
                // Reaching the boundary already counts as a warning. With a boundary of 90, 90
                // percent is red and 89 percent is black. A new brush is created on every read.
                if (UsedPercent >= IocContainer.Get<IConfiguration>().QuotaWarningBoundary)
                {
                    return new SolidColorBrush(Colors.Red);
                }

                return new SolidColorBrush(Colors.Black);
            }
        }

        /// <summary>
        /// Gets or sets link to purchase storage.
        /// </summary>
        public string Link { get; set; }
        #endregion
    }
}
