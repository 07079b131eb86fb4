/*
 * The small browser window: the page it shows, its title and its size.
 */
using System;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class BrowserViewModel : ZenneNor.PublicUI.WPF.MVVM.ViewModel
    {
        public BrowserViewModel(string url, string title, double height, double width)
        {
            Url = url;
            Title = title;
            Height = height;
            Width = width;
        }

        /// <summary>
        /// The address of the page shown.
        /// </summary>
        public string Url { get; private set; }

        /// <summary>
        /// The window's height.
        /// </summary>
        public double Height { get; private set; }

        /// <summary>
        /// The window's width.
        /// </summary>
        public double Width { get; private set; }
    }
}
