/*
 * Wraps an item of a list whose rows can be checked; the check state is announced.
 */
using System.ComponentModel;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class CheckBoxItem<T> : INotifyPropertyChanged
    {
        private bool isChecked;

        public CheckBoxItem(T item)
        {
            Item = item;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The wrapped item.
        /// </summary>
        public T Item { get; private set; }

        /// <summary>
        /// Whether the row is checked.
        /// </summary>
        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
    }
}
