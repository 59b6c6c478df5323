/*
 * Orders rows of the file list by one column and keeps folders above files whatever the direction.
 * Column 2 compares byte sizes and column 3 write times. Any other column compares its cell text,
 * ignoring case. The sign is flipped last for descending order.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;

namespace MatrixExplorer
{
    class FileListComparer : IComparer
    {
        private readonly int _column;
        private readonly bool _ascending;

        public FileListComparer(int column, bool ascending)
        {
            _column = column;
            _ascending = ascending;
        }

        public int Compare(object x, object y)
        {
            var itemX = (ListViewItem)x;
            var itemY = (ListViewItem)y;
            var dataX = itemX.Tag as FileItemData;
            var dataY = itemY.Tag as FileItemData;
            bool xDir = dataX != null && dataX.IsDirectory;
            bool yDir = dataY != null && dataY.IsDirectory;
            // This returns before the direction is applied, so descending order still lists
            // folders first. A row with no FileItemData tag counts as a file.
            if (xDir != yDir)
                return xDir ? -1 : 1;

            int result;
            if (_column == 2)
            {
                long sizeX = GetFileSize(dataX, itemX);
                long sizeY = GetFileSize(dataY, itemY);
                result = CompareLong(sizeX, sizeY);
            }
            else if (_column == 3)
            {
                DateTime timeX = GetWriteTime(dataX);
                DateTime timeY = GetWriteTime(dataY);
                result = DateTime.Compare(timeX, timeY);
            }
            else
            {
                string valueX = GetSubItem(itemX, _column);
                string valueY = GetSubItem(itemY, _column);
                result = StringComparer.CurrentCultureIgnoreCase.Compare(valueX, valueY);
            }

            return _ascending ? result : -result;
        }

        private static string GetSubItem(ListViewItem item, int column)
        {
            // A missing cell reads as an empty string, which sorts before any text.
            return column < item.SubItems.Count ? item.SubItems[column].Text : "";
        }

        /// <summary>
        /// Without item data, the tag is read as a path and the size is taken from disk. A missing
        /// or unreadable file gives -1, so it sorts before empty files in ascending order.
        /// </summary>
        private static long GetFileSize(FileItemData data, ListViewItem item)
        {
            if (data != null)
                return data.Size;

            try
            {
                string path = Convert.ToString(item.Tag);
                if (File.Exists(path))
                    return new FileInfo(path).Length;
            }
            catch
            {
            }
            return -1;
        }

        private static DateTime GetWriteTime(FileItemData data)
        {
            // Rows without data get the earliest possible time and so come first in ascending
            // order.
            return data != null ? data.LastWriteTime : DateTime.MinValue;
        }

        private static int CompareLong(long a, long b)
        {
            return a < b ? -1 : (a > b ? 1 : 0);
        }
    }
}
