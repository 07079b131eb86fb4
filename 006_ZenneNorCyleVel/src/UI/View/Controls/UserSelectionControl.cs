/*
 * The recipient box of the sharing window: a text field whose typed text is searched through the
 * bound DataProvider (the Intellibox results provider of the view model), with the results in a
 * drop-down list. Choosing a result (Enter or double click) sets SelectedItem and runs
 * SelectCommand, which adds the recipient.
 */
using System.Collections;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using FeserWard.Controls;

namespace ZenneNor.CyleVel.UI.View.Controls
{
    public class UserSelectionControl : UserControl
    {
        /// <summary>
        /// The results provider the typed text is searched with; while it is null, no search runs
        /// and the list stays closed.
        /// </summary>
        public static readonly DependencyProperty DataProviderProperty = DependencyProperty.Register(
            nameof(DataProvider), typeof(IIntelliboxResultsProvider), typeof(UserSelectionControl));

        /// <summary>
        /// Two-way by default, so the item chosen in Choose flows back to the bound view-model
        /// property, null included.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(
            nameof(SelectedItem), typeof(object), typeof(UserSelectionControl),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        /// <summary>
        /// Every change of Text, whether typed or set from a binding, starts a new search through
        /// OnTextChanged.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(
            nameof(Text), typeof(string), typeof(UserSelectionControl),
            new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnTextChanged));

        public static readonly DependencyProperty SelectCommandProperty = DependencyProperty.Register(
            nameof(SelectCommand), typeof(ICommand), typeof(UserSelectionControl));

        /// <summary>
        /// Changing this property sets the list's DisplayMemberPath at once; the default
        /// "DisplayName" matches the value the list is created with, since the callback does not
        /// run for the default.
        /// </summary>
        public static readonly DependencyProperty DisplayMemberPathOfResultsProperty = DependencyProperty.Register(
            nameof(DisplayMemberPathOfResults), typeof(string), typeof(UserSelectionControl),
            new PropertyMetadata("DisplayName", (d, e) => ((UserSelectionControl)d).results.DisplayMemberPath = (string)e.NewValue));

        /// <summary>
        /// The most results asked for per search.
        /// </summary>
        private const int MaxResults = 10;

        private readonly TextBox textBox = new TextBox();
        private readonly ListBox results = new ListBox { DisplayMemberPath = "DisplayName" };
        private readonly Popup popup;
        /// <summary>
        /// Counts the searches started; Search compares it after the await to drop answers that
        /// have been overtaken.
        /// </summary>
        private int searchNumber;

        public UserSelectionControl()
        {
            // StaysOpen false lets a click outside the popup close it without any handler here.
            popup = new Popup
            {
                Child = results,
                PlacementTarget = textBox,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
            };
            var panel = new Grid();
            panel.Children.Add(textBox);
            panel.Children.Add(popup);
            Content = panel;
            // Focus() on the control works and hands the focus on; Tab goes straight to the box.
            Focusable = true;
            IsTabStop = false;

            // PropertyChanged pushes each keystroke to Text instead of waiting for focus loss, so
            // results follow the typing.
            textBox.SetBinding(TextBox.TextProperty, new System.Windows.Data.Binding(nameof(Text))
            {
                Source = this,
                Mode = System.Windows.Data.BindingMode.TwoWay,
                UpdateSourceTrigger = System.Windows.Data.UpdateSourceTrigger.PropertyChanged,
            });
            textBox.PreviewKeyDown += TextBoxPreviewKeyDown;
            results.MouseDoubleClick += (sender, e) => Choose();
            results.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Return)
                {
                    Choose();
                }
            };
        }

        public IIntelliboxResultsProvider DataProvider
        {
            get { return (IIntelliboxResultsProvider)GetValue(DataProviderProperty); }
            set { SetValue(DataProviderProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ICommand SelectCommand
        {
            get { return (ICommand)GetValue(SelectCommandProperty); }
            set { SetValue(SelectCommandProperty, value); }
        }

        /// <summary>
        /// The property of a result that the list shows.
        /// </summary>
        public string DisplayMemberPathOfResults
        {
            get { return (string)GetValue(DisplayMemberPathOfResultsProperty); }
            set { SetValue(DisplayMemberPathOfResultsProperty, value); }
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (Equals(e.NewFocus, this))
            {
                textBox.Focus();
            }
        }

        private static void OnTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((UserSelectionControl)d).Search((string)e.NewValue);
        }

        /// <summary>
        /// Searches off the UI thread; only the answer to the latest search is shown.
        /// </summary>
        private async void Search(string term)
        {
            var provider = DataProvider;
            // The count goes up even when the search is skipped below, so clearing the box also
            // outdates a search still running: type "a" (search 1), then clear (number 2), and
            // search 1's answer is dropped.
            var number = ++searchNumber;
            if (provider == null || string.IsNullOrEmpty(term))
            {
                popup.IsOpen = false;
                return;
            }

            // DoSearch runs on a thread-pool thread, so the provider must not touch UI objects; a
            // null answer becomes an empty list, and ToList finishes the enumeration on that
            // thread.
            var found = await Task.Run(() => (provider.DoSearch(term, MaxResults, null) ?? new object[0]).Cast<object>().ToList());
            // Example: typing "a" then "ab" starts searches 1 and 2; if the answer to 1 arrives
            // after 2 began, 1 differs from 2 and it is ignored.
            if (number != searchNumber)
            {
                return;
            }
            results.ItemsSource = found;
            // The popup opens only when something was found, so an empty answer also closes a list
            // left open by an earlier search.
            popup.IsOpen = found.Count > 0;
        }

        private void TextBoxPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down && popup.IsOpen)
            {
                // Selecting index 0 first means Choose picks the first result even when no
                // container exists yet to take the focus.
                results.SelectedIndex = 0;
                (results.ItemContainerGenerator.ContainerFromIndex(0) as UIElement)?.Focus();
                e.Handled = true;
            }
            else if (e.Key == Key.Return)
            {
                // Return chooses even with the popup closed; Choose then falls back to the list's
                // current selection.
                Choose();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                popup.IsOpen = false;
            }
        }

        private void Choose()
        {
            // Order of choice: the list's selected item, else the first result while the popup is
            // open, else null.
            var chosen = results.SelectedItem ?? (popup.IsOpen ? ((IList)results.ItemsSource)?.Cast<object>().FirstOrDefault() : null);
            popup.IsOpen = false;
            SelectedItem = chosen;
            // The command receives the same value as SelectedItem, which can be null, so
            // CanExecute must accept null.
            if (SelectCommand != null && SelectCommand.CanExecute(chosen))
            {
                SelectCommand.Execute(chosen);
            }
            // Focus goes back to the text box so the next recipient can be typed straight away.
            textBox.Focus();
        }
    }
}
