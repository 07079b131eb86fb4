/*
 * Immutable pair: the index of the first visible list item and how many items are visible from
 * there. Nothing checks that either value is non-negative.
 */
using System.Windows.Controls;
using ZenneNor.CyleVel.UI.ViewModel;

namespace ZenneNor.CyleVel.UI.View
{
    public class VisibleListItems
    {
        public int StartIndex { get; }
        public int ItemCount { get; }

        public VisibleListItems(int startIndex, int itemCount)
        {
            StartIndex = startIndex;
            ItemCount = itemCount;
        }
    }
}
