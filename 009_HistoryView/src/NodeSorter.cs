using System.Collections;
using System.Windows.Forms;

namespace HistoryView
{
    /// <summary>
    /// Orders tree nodes by their text.
    /// </summary>
    class NodeSorter : IComparer
    {
        public int Compare(object x, object y)
        {
            return string.Compare((x as TreeNode).Text, (y as TreeNode).Text);
        }
    }
}
