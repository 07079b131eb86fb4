/*
 * Stand-in for the ToastNotification library (not served by NuGet). Shows a small borderless,
 * topmost WPF window at the bottom right of the work area with an image, a title and the message.
 * It closes itself after a few seconds; a click closes it and runs the given action. Without a
 * running WPF application it gets a dispatcher thread of its own.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace ToastNotification
{
    /// <summary>
    /// Shows toast notifications.
    /// </summary>
    public static class Notify
    {
        private static readonly TimeSpan ShowTime = TimeSpan.FromSeconds(6);

        /// <summary>
        /// Shows a notification and returns at once.
        /// </summary>
        /// <param name="message">The text of the notification.</param>
        /// <param name="title">The title shown above the text.</param>
        /// <param name="imagePath">A file path or URI of the image shown beside the text; none is shown if it cannot be loaded.</param>
        /// <param name="onClick">Run when the user clicks the notification.</param>
        public static void ShowToastNotification(string message, string title, string imagePath, Action onClick = null)
        {
            var application = Application.Current;
            if (application != null && !application.Dispatcher.HasShutdownStarted)
            {
                application.Dispatcher.BeginInvoke(new Action(() => CreateWindow(message, title, imagePath, onClick).Show()));
                return;
            }

            var thread = new Thread(() =>
            {
                var window = CreateWindow(message, title, imagePath, onClick);
                window.Closed += (sender, e) => Dispatcher.CurrentDispatcher.BeginInvokeShutdown(DispatcherPriority.Background);
                window.Show();
                Dispatcher.Run();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
        }

        private static Window CreateWindow(string message, string title, string imagePath, Action onClick)
        {
            var text = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
            text.Children.Add(new TextBlock { Text = title, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 4) });
            text.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap });

            var content = new DockPanel { Margin = new Thickness(12) };
            var image = LoadImage(imagePath);
            if (image != null)
            {
                var picture = new Image { Source = image, Width = 48, Height = 48, Margin = new Thickness(0, 0, 12, 0), VerticalAlignment = VerticalAlignment.Top };
                DockPanel.SetDock(picture, Dock.Left);
                content.Children.Add(picture);
            }
            content.Children.Add(text);

            var window = new Window
            {
                Title = title,
                Content = new Border { Child = content, Background = Brushes.White, BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1) },
                Width = 360,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                Topmost = true,
                ShowInTaskbar = false,
                ShowActivated = false,
                Cursor = System.Windows.Input.Cursors.Hand
            };

            // Placed once its height is known, at the bottom right of the work area.
            window.SizeChanged += (sender, e) =>
            {
                var workArea = SystemParameters.WorkArea;
                window.Left = workArea.Right - window.ActualWidth - 8;
                window.Top = workArea.Bottom - window.ActualHeight - 8;
            };

            var timer = new DispatcherTimer { Interval = ShowTime };
            timer.Tick += (sender, e) => window.Close();
            window.Closed += (sender, e) => timer.Stop();
            window.MouseLeftButtonUp += (sender, e) =>
            {
                window.Close();
                if (onClick != null)
                {
                    onClick();
                }
            };
            timer.Start();
            return window;
        }

        private static ImageSource LoadImage(string imagePath)
        {
            if (string.IsNullOrEmpty(imagePath))
            {
                return null;
            }
            try
            {
                Uri uri;
                if (!Uri.TryCreate(imagePath, UriKind.Absolute, out uri))
                {
                    uri = new Uri(Path.GetFullPath(imagePath));
                }
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = uri;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                return image;
            }
            catch (Exception)
            {
                // The notification is shown without an image.
                return null;
            }
        }
    }
}
