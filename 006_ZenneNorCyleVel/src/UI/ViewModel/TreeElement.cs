/*
 * A node of a folder tree whose nodes can be checked: its name and its sub nodes.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace ZenneNor.CyleVel.UI.ViewModel
{
    public class TreeElement : INotifyPropertyChanged
    {
        private bool isChecked;

        public TreeElement(string name)
        {
            Name = name;
            Children = new List<TreeElement>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The folder's name (the full path for a root).
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The sub folders.
        /// </summary>
        public List<TreeElement> Children { get; private set; }

        /// <summary>
        /// Whether the folder is selected.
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
