/*
 * How a sharing dialog reacts to an error: whether it shows a message box (text, buttons, image)
 * and whether it closes afterwards.
 */
using System.Windows;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class OxSharingError
    {
        /// <summary>
        /// The text shown to the user.
        /// </summary>
        public string Message { get; set; }

        public MessageBoxImage Image { get; set; } = MessageBoxImage.Error;

        public MessageBoxButton Button { get; set; } = MessageBoxButton.OK;

        /// <summary>
        /// Whether the message box is shown.
        /// </summary>
        public bool ShowMessage { get; set; }

        /// <summary>
        /// Whether the dialog closes after the error.
        /// </summary>
        public bool CloseDialog { get; set; }
    }
}
