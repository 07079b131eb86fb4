/*
 * Stand-in for FontAwesome.WPF's ImageAwesome (not served by NuGet). The icon font is not
 * available, so each icon is a plain vector shape of its own, drawn on a 16 x 16 grid and filled
 * with the given brush.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;

namespace FontAwesome.WPF
{
    /// <summary>
    /// An image that shows an icon.
    /// </summary>
    public class ImageAwesome : Image
    {
        private static readonly Dictionary<FontAwesomeIcon, string> shapes = new Dictionary<FontAwesomeIcon, string>
        {
            { FontAwesomeIcon.Folder, "M0,2 L6,2 L8,4 L16,4 L16,14 L0,14 Z" },
            { FontAwesomeIcon.FolderOpen, "M0,2 L6,2 L8,4 L14,4 L14,6 L3,6 L0,13 Z M3.5,7 L16,7 L12.5,14 L0,14 Z" },
            { FontAwesomeIcon.User, "M8,1 A3.5,3.5 0 1 1 7.99,1 Z M1,15 C1,9.5 15,9.5 15,15 Z" },
            { FontAwesomeIcon.Users, "M5,2 A3,3 0 1 1 4.99,2 Z M0,14 C0,9 10,9 10,14 Z M11,2 A3,3 0 1 1 10.99,2 Z M11,14 C11,11.5 10.5,10.2 9.5,9.4 C12,8.6 16,9.8 16,14 Z" },
            { FontAwesomeIcon.Group, "M8,2 A2.5,2.5 0 1 1 7.99,2 Z M4,14 C4,9 12,9 12,14 Z M3,4 A2,2 0 1 1 2.99,4 Z M0,13 C0,9.5 5,9 5.5,10.5 C4.5,11.3 4,12 4,13 Z M13,4 A2,2 0 1 1 12.99,4 Z M16,13 C16,9.5 11,9 10.5,10.5 C11.5,11.3 12,12 12,13 Z" },
            { FontAwesomeIcon.Link, "M1,8 L4,5 L7,5 L6,6.5 L4.6,6.5 L2.6,8.5 L4.6,10.5 L8,10.5 L9.5,9 L11,9 L8.6,12 L4,12 Z M15,8 L12,11 L9,11 L10,9.5 L11.4,9.5 L13.4,7.5 L11.4,5.5 L8,5.5 L6.5,7 L5,7 L7.4,4 L12,4 Z" }
        };

        /// <summary>
        /// Draws the icon in the brush and returns it as an image (frozen where the brush allows).
        /// </summary>
        public static ImageSource CreateImageSource(FontAwesomeIcon icon, Brush foregroundBrush)
        {
            var geometry = Geometry.Parse(shapes[icon]);
            var drawing = new DrawingGroup();
            // A transparent square keeps every icon at the same 16 x 16 size.
            drawing.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(new System.Windows.Rect(0, 0, 16, 16))));
            drawing.Children.Add(new GeometryDrawing(foregroundBrush, null, geometry));
            var image = new DrawingImage(drawing);
            if (image.CanFreeze)
            {
                image.Freeze();
            }
            return image;
        }
    }
}
