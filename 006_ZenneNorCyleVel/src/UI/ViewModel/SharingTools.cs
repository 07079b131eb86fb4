/*
 * Turns raw image bytes into a frozen WPF BitmapImage, or returns null when the bytes are null or
 * empty or decoding fails. Failures are logged with their message and stack trace instead of being
 * thrown.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public static class SharingTools
    {
        public static BitmapImage LoadImage(this byte[] imageData)
        {
            try
            {
                if (imageData == null || imageData.Length == 0) return null;
                var image = new BitmapImage();
                using (var mem = new MemoryStream(imageData))
                {
                    mem.Position = 0;
                    image.BeginInit();
                    image.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad decodes the whole stream during EndInit, so the bitmap stays valid
                    // after the using block disposes the MemoryStream.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = null;
                    image.StreamSource = mem;
                    image.EndInit();
                }
                // Freezing makes the bitmap read-only so it can be used from threads other than
                // the one that created it.
                image.Freeze();
                return image;
            }
            catch (Exception ex)
            {
                Logger.Error("Error LoadImage: {0}", ex.Message);
                Logger.Verbose(ex.StackTrace);
                return null;
            }
        }
    }
}
