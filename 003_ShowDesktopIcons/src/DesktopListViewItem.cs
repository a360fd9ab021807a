/*
 * List item that can carry a parent item and a folder flag; the constructor only passes the column
 * texts to ListViewItem, so both properties keep their defaults until set.
 */
using System.Windows.Forms;

namespace ShowDesktopIcons
{
    class DesktopListViewItem : ListViewItem
    {
        private ListViewItem _parentItem;

        public ListViewItem ParentItem
        {
            get { return _parentItem; }
            set { _parentItem = value; }
        }


        public bool IsFolder
        {
            get { return _isFolder; }
            set { _isFolder = value; }
        }
        private bool _isFolder=false;


        public DesktopListViewItem(DesktopListViewItem ParentItem, string[] items):
            base(items)
        {

        }
        

    }
}
