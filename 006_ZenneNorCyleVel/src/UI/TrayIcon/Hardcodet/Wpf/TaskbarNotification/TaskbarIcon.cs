/*
 * The client's tray icon control, placed in a window's XAML. The vendored part of this control
 * holds only enums and interop, so the control itself is built on Windows Forms' NotifyIcon: it
 * shows the icon (IconSource, else the program's icon) with ToolTipText as its tooltip, system
 * balloons, WPF context menus and custom WPF balloons, and raises routed events for the tray mouse
 * actions. Calls from other threads are passed to the control's dispatcher.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification.Interop;
using Forms = System.Windows.Forms;

namespace ZenneNor.CyleVel.UI.TrayIcon.Hardcodet.Wpf.TaskbarNotification
{
    /// <summary>
    /// An icon in the notification area of the taskbar.
    /// </summary>
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        /// <summary>
        /// How long a system balloon asks to stay (Windows may shorten it).
        /// </summary>
        private const int BalloonTimeout = 10000;

        /// <summary>
        /// Windows Forms refuses tooltips longer than this.
        /// </summary>
        private const int MaxToolTipLength = 63;

        private readonly Forms.NotifyIcon notifyIcon;
        private IntPtr iconHandle;
        private Popup customBalloon;
        private DispatcherTimer balloonTimer;
        private bool disposed;

        /// <summary>
        /// The tooltip text of the icon.
        /// </summary>
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(
            "ToolTipText", typeof(string), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d).UpdateToolTip(false)));

        /// <summary>
        /// The image shown in the tray; the program's icon while none is set.
        /// </summary>
        public static readonly DependencyProperty IconSourceProperty = DependencyProperty.Register(
            "IconSource", typeof(ImageSource), typeof(TaskbarIcon),
            new PropertyMetadata(null, (d, e) => ((TaskbarIcon)d).SetIcon((ImageSource)e.NewValue)));

        /// <summary>
        /// Raised when the user clicks a system balloon.
        /// </summary>
        public static readonly RoutedEvent TrayBalloonTipClickedEvent = EventManager.RegisterRoutedEvent(
            "TrayBalloonTipClicked", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        /// <summary>
        /// Raised before the tooltip opens; setting Handled keeps it closed.
        /// </summary>
        public static readonly RoutedEvent PreviewTrayToolTipOpenEvent = EventManager.RegisterRoutedEvent(
            "PreviewTrayToolTipOpen", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        /// <summary>
        /// Raised when the right mouse button is pressed on the icon.
        /// </summary>
        public static readonly RoutedEvent TrayRightMouseDownEvent = EventManager.RegisterRoutedEvent(
            "TrayRightMouseDown", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        /// <summary>
        /// Raised when the context menu is about to open; setting Handled keeps it closed.
        /// </summary>
        public static readonly RoutedEvent TrayContextMenuOpenEvent = EventManager.RegisterRoutedEvent(
            "TrayContextMenuOpen", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        /// <summary>
        /// Creates the icon and shows it in the notification area.
        /// </summary>
        public TaskbarIcon()
        {
            notifyIcon = new Forms.NotifyIcon();
            notifyIcon.MouseDown += NotifyIconMouseDown;
            notifyIcon.MouseUp += NotifyIconMouseUp;
            notifyIcon.MouseMove += (sender, e) => UpdateToolTip(true);
            notifyIcon.BalloonTipClicked += (sender, e) => RaiseEvent(new RoutedEventArgs(TrayBalloonTipClickedEvent, this));
            SetIcon(null);
            notifyIcon.Visible = true;
        }

        public event RoutedEventHandler TrayBalloonTipClicked
        {
            add { AddHandler(TrayBalloonTipClickedEvent, value); }
            remove { RemoveHandler(TrayBalloonTipClickedEvent, value); }
        }

        public event RoutedEventHandler PreviewTrayToolTipOpen
        {
            add { AddHandler(PreviewTrayToolTipOpenEvent, value); }
            remove { RemoveHandler(PreviewTrayToolTipOpenEvent, value); }
        }

        public event RoutedEventHandler TrayRightMouseDown
        {
            add { AddHandler(TrayRightMouseDownEvent, value); }
            remove { RemoveHandler(TrayRightMouseDownEvent, value); }
        }

        public event RoutedEventHandler TrayContextMenuOpen
        {
            add { AddHandler(TrayContextMenuOpenEvent, value); }
            remove { RemoveHandler(TrayContextMenuOpenEvent, value); }
        }

        /// <summary>
        /// The tooltip text of the icon (Windows shows at most 63 characters).
        /// </summary>
        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        /// <summary>
        /// The image shown in the tray; the program's icon while none is set.
        /// </summary>
        public ImageSource IconSource
        {
            get { return (ImageSource)GetValue(IconSourceProperty); }
            set { SetValue(IconSourceProperty, value); }
        }

        /// <summary>
        /// Shows a system balloon with a standard icon. An empty message shows nothing.
        /// </summary>
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            Run(() => notifyIcon.ShowBalloonTip(BalloonTimeout, title ?? string.Empty, message, ToToolTipIcon(symbol)));
        }

        /// <summary>
        /// Shows a WPF element as a balloon at the bottom right of the work area, in place of any
        /// custom balloon shown before.
        /// </summary>
        /// <param name="balloon">The element to show.</param>
        /// <param name="animation">How the balloon appears.</param>
        /// <param name="timeout">Milliseconds until it closes by itself; null keeps it open.</param>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            Run(() =>
            {
                CloseBalloon();

                balloon.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
                var workArea = SystemParameters.WorkArea;
                customBalloon = new Popup
                {
                    Child = balloon,
                    AllowsTransparency = true,
                    PopupAnimation = animation,
                    StaysOpen = true,
                    Placement = PlacementMode.AbsolutePoint,
                    HorizontalOffset = workArea.Right - balloon.DesiredSize.Width,
                    VerticalOffset = workArea.Bottom - balloon.DesiredSize.Height
                };
                customBalloon.IsOpen = true;

                if (timeout.HasValue)
                {
                    balloonTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout.Value) };
                    balloonTimer.Tick += (sender, e) => CloseBalloon();
                    balloonTimer.Start();
                }
            });
        }

        /// <summary>
        /// Closes the custom balloon, if one is shown.
        /// </summary>
        public void CloseBalloon()
        {
            Run(() =>
            {
                if (balloonTimer != null)
                {
                    balloonTimer.Stop();
                    balloonTimer = null;
                }
                if (customBalloon != null)
                {
                    customBalloon.IsOpen = false;
                    customBalloon.Child = null;
                    customBalloon = null;
                }
            });
        }

        /// <summary>
        /// Opens the given menu at the mouse position, as the icon's context menu would open.
        /// </summary>
        public void ShowCustomContextMenu(ContextMenu contextMenu)
        {
            Run(() => OpenContextMenu(contextMenu));
        }

        /// <summary>
        /// Removes the icon from the notification area and closes its balloon.
        /// </summary>
        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            CloseBalloon();
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
            if (iconHandle != IntPtr.Zero)
            {
                WinApi.DestroyIcon(iconHandle);
                iconHandle = IntPtr.Zero;
            }
        }

        private void NotifyIconMouseDown(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button == Forms.MouseButtons.Right)
            {
                RaiseEvent(new RoutedEventArgs(TrayRightMouseDownEvent, this));
            }
        }

        private void NotifyIconMouseUp(object sender, Forms.MouseEventArgs e)
        {
            if (e.Button != Forms.MouseButtons.Right || ContextMenu == null)
            {
                return;
            }
            var args = new RoutedEventArgs(TrayContextMenuOpenEvent, this);
            RaiseEvent(args);
            if (!args.Handled)
            {
                OpenContextMenu(ContextMenu);
            }
        }

        private void OpenContextMenu(ContextMenu contextMenu)
        {
            // The menu is not in the visual tree, so it gets the icon's data context unless it has its own.
            if (contextMenu.ReadLocalValue(DataContextProperty) == DependencyProperty.UnsetValue)
            {
                contextMenu.SetBinding(DataContextProperty, new Binding("DataContext") { Source = this });
            }
            contextMenu.Placement = PlacementMode.MousePoint;
            contextMenu.IsOpen = true;

            // The menu closes on a click elsewhere only when its window is in the foreground.
            var source = PresentationSource.FromVisual(contextMenu) as HwndSource;
            if (source != null)
            {
                WinApi.SetForegroundWindow(source.Handle);
            }
        }

        /// <summary>
        /// Sets the tooltip from ToolTipText; when the mouse is on the icon, PreviewTrayToolTipOpen
        /// is raised first and a handled event empties the tooltip.
        /// </summary>
        private void UpdateToolTip(bool raisePreview)
        {
            var text = ToolTipText ?? string.Empty;
            if (raisePreview)
            {
                var args = new RoutedEventArgs(PreviewTrayToolTipOpenEvent, this);
                RaiseEvent(args);
                if (args.Handled)
                {
                    text = string.Empty;
                }
            }
            notifyIcon.Text = text.Length > MaxToolTipLength ? text.Substring(0, MaxToolTipLength) : text;
        }

        private void SetIcon(ImageSource source)
        {
            var oldHandle = iconHandle;
            iconHandle = IntPtr.Zero;
            try
            {
                if (source == null)
                {
                    var entry = Assembly.GetEntryAssembly();
                    notifyIcon.Icon = entry != null ? Icon.ExtractAssociatedIcon(entry.Location) : SystemIcons.Application;
                }
                else
                {
                    iconHandle = ToIconHandle(source);
                    notifyIcon.Icon = Icon.FromHandle(iconHandle);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error setting the tray icon image: " + e.Message);
                Logger.Verbose(e.StackTrace);
            }
            if (oldHandle != IntPtr.Zero)
            {
                WinApi.DestroyIcon(oldHandle);
            }
        }

        /// <summary>
        /// Draws the image at the small icon size and returns it as an icon handle.
        /// </summary>
        private static IntPtr ToIconHandle(ImageSource source)
        {
            var size = Forms.SystemInformation.SmallIconSize;
            var visual = new DrawingVisual();
            using (var context = visual.RenderOpen())
            {
                context.DrawImage(source, new Rect(0, 0, size.Width, size.Height));
            }
            var rendered = new RenderTargetBitmap(size.Width, size.Height, 96, 96, PixelFormats.Pbgra32);
            rendered.Render(visual);

            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rendered));
            using (var stream = new MemoryStream())
            {
                encoder.Save(stream);
                stream.Position = 0;
                using (var bitmap = new Bitmap(stream))
                {
                    return bitmap.GetHicon();
                }
            }
        }

        private static Forms.ToolTipIcon ToToolTipIcon(BalloonIcon symbol)
        {
            switch (symbol)
            {
                case BalloonIcon.Info:
                    return Forms.ToolTipIcon.Info;
                case BalloonIcon.Warning:
                    return Forms.ToolTipIcon.Warning;
                case BalloonIcon.Error:
                    return Forms.ToolTipIcon.Error;
                default:
                    return Forms.ToolTipIcon.None;
            }
        }

        private void Run(Action action)
        {
            if (Dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                Dispatcher.Invoke(action);
            }
        }
    }
}
