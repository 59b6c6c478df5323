using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;

namespace MatrixExplorer
{
    /// <summary>
    /// A favourites menu entry with an inline delete button painted at its right edge, so one row
    /// can either open or remove a path.
    /// </summary>
    class FavoritePathMenuItem : ToolStripItem
    {
        private readonly string _path;
        private Rectangle _deleteBounds;
        private bool _deleteHot;

        public event EventHandler OpenRequested;
        public event EventHandler DeleteRequested;

        public FavoritePathMenuItem(string path, string displayText)
        {
            _path = path;
            Text = displayText;
            ToolTipText = path;
            AutoSize = true;
        }

        public override Size GetPreferredSize(Size constrainingSize)
        {
            Size textSize = TextRenderer.MeasureText(Text, Font);
            // The width reserves 54 px for padding and the delete box, with a 280 px minimum. A
            // 300 px label gives 354 px.
            return new Size(Math.Max(280, textSize.Width + 54), 26);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle fullBounds = new Rectangle(Point.Empty, this.Size);
            // The row also highlights while only the delete box is hot, so the hover feedback
            // stays visible.
            bool selected = Selected || _deleteHot;
            Color backColor = selected ? Color.FromArgb(236, 243, 255) : Color.White;
            Color textColor = Enabled ? ForeColor : SystemColors.GrayText;
            Color deleteColor = _deleteHot ? Color.FromArgb(184, 45, 45) : Color.FromArgb(96, 105, 118);

            using (SolidBrush backBrush = new SolidBrush(backColor))
                e.Graphics.FillRectangle(backBrush, fullBounds);

            // The text width leaves 38 px on the right for the delete box, and the Math.Max keeps
            // it at least 8 px when the item is narrow.
            Rectangle textBounds = new Rectangle(8, 0, Math.Max(8, this.Width - 38), this.Height);
            TextRenderer.DrawText(
                e.Graphics,
                Text,
                Font,
                textBounds,
                textColor,
                TextFormatFlags.NoPrefix | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);

            // The delete box is recorded during paint. Mouse hit tests use this last painted
            // rectangle, so before the first paint it is empty and every click opens.
            _deleteBounds = new Rectangle(Width - 28, 3, 22, Height - 6);
            if (_deleteHot)
            {
                using (SolidBrush deleteBrush = new SolidBrush(Color.FromArgb(255, 232, 232)))
                using (Pen deletePen = new Pen(Color.FromArgb(230, 140, 140)))
                {
                    e.Graphics.FillRectangle(deleteBrush, _deleteBounds);
                    e.Graphics.DrawRectangle(
                        deletePen,
                        _deleteBounds.X,
                        _deleteBounds.Y,
                        _deleteBounds.Width - 1,
                        _deleteBounds.Height - 1);
                }
            }

            using (Pen deletePen = new Pen(deleteColor, 1.8f))
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                int cx = _deleteBounds.Left + _deleteBounds.Width / 2;
                int cy = _deleteBounds.Top + _deleteBounds.Height / 2;
                e.Graphics.DrawLine(deletePen, cx - 4, cy - 4, cx + 4, cy + 4);
                e.Graphics.DrawLine(deletePen, cx - 4, cy + 4, cx + 4, cy - 4);
            }
        }

        /// <summary>
        /// Invalidate is called only when the hot state changes, so plain mouse movement does not
        /// cause a repaint each time.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            bool hot = _deleteBounds.Contains(e.Location);
            if (_deleteHot != hot)
            {
                _deleteHot = hot;
                Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (_deleteHot)
            {
                _deleteHot = false;
                Invalidate();
            }
        }

        /// <summary>
        /// Only a left release acts. Inside the delete box it raises delete, and anywhere else it
        /// raises open. The drop-down is then closed in either case, because a custom ToolStripItem
        /// does not close it by itself.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.Button != MouseButtons.Left)
                return;

            if (_deleteBounds.Contains(e.Location))
            {
                if (DeleteRequested != null)
                    DeleteRequested(this, EventArgs.Empty);
            }
            else if (OpenRequested != null)
            {
                OpenRequested(this, EventArgs.Empty);
            }

            ToolStripDropDown owner = Owner as ToolStripDropDown;
            if (owner != null)
                owner.Close(ToolStripDropDownCloseReason.ItemClicked);
        }

        /// <summary>
        /// ToString returns the full path rather than the display text, so code that reads the item
        /// as a string gets the path.
        /// </summary>
        public override string ToString()
        {
            return _path;
        }
    }
    /// <summary>
    /// A colour set for the window. Ink and Muted are text colours drawn on Background or Surface,
    /// and Accent is used for highlights.
    /// </summary>
    class AppTheme
    {
        public string Name;
        public Color Background;
        public Color Surface;
        public Color Line;
        public Color Ink;
        public Color Muted;
        public Color Accent;

        public AppTheme(string name, Color background, Color surface, Color line, Color ink, Color muted, Color accent)
        {
            Name = name;
            Background = background;
            Surface = surface;
            Line = line;
            Ink = ink;
            Muted = muted;
            Accent = accent;
        }

        /// <summary>
        /// The first entry is the light default theme. A fresh list is built on every call, so
        /// callers may change it freely.
        /// </summary>
        public static List<AppTheme> CreateDefaults()
        {
            return new List<AppTheme>
            {
                new AppTheme("Windows", Color.FromArgb(232, 238, 247), Color.FromArgb(255, 255, 255), Color.FromArgb(145, 162, 186), Color.FromArgb(24, 35, 52), Color.FromArgb(84, 99, 120), Color.FromArgb(0, 105, 230)),
                new AppTheme("クラシック", Color.FromArgb(210, 210, 210), Color.FromArgb(236, 236, 236), Color.FromArgb(116, 116, 116), Color.FromArgb(18, 18, 18), Color.FromArgb(70, 70, 70), Color.FromArgb(0, 92, 180)),
                new AppTheme("スノー", Color.FromArgb(221, 235, 246), Color.FromArgb(250, 254, 255), Color.FromArgb(128, 170, 200), Color.FromArgb(16, 43, 66), Color.FromArgb(72, 104, 128), Color.FromArgb(0, 132, 190)),
                new AppTheme("グラファイト", Color.FromArgb(30, 33, 38), Color.FromArgb(48, 53, 61), Color.FromArgb(94, 103, 116), Color.FromArgb(238, 241, 245), Color.FromArgb(175, 184, 196), Color.FromArgb(122, 150, 190)),
                new AppTheme("ノワール", Color.FromArgb(15, 15, 15), Color.FromArgb(22, 22, 22), Color.FromArgb(54, 54, 54), Color.FromArgb(238, 238, 238), Color.FromArgb(158, 158, 158), Color.FromArgb(85, 170, 255)),
                new AppTheme("ミッドナイト", Color.FromArgb(10, 16, 28), Color.FromArgb(20, 29, 46), Color.FromArgb(55, 78, 114), Color.FromArgb(238, 246, 255), Color.FromArgb(164, 183, 207), Color.FromArgb(59, 145, 255)),
                new AppTheme("フォレスト", Color.FromArgb(19, 43, 31), Color.FromArgb(31, 68, 49), Color.FromArgb(75, 122, 91), Color.FromArgb(238, 250, 240), Color.FromArgb(176, 211, 184), Color.FromArgb(61, 190, 116)),
                new AppTheme("オーシャン", Color.FromArgb(7, 48, 75), Color.FromArgb(14, 83, 118), Color.FromArgb(63, 145, 175), Color.FromArgb(235, 250, 255), Color.FromArgb(165, 218, 234), Color.FromArgb(34, 190, 222)),
                new AppTheme("ワイン", Color.FromArgb(62, 17, 36), Color.FromArgb(94, 30, 57), Color.FromArgb(152, 73, 103), Color.FromArgb(255, 241, 247), Color.FromArgb(226, 174, 196), Color.FromArgb(235, 92, 150)),
                new AppTheme("アンバー", Color.FromArgb(72, 44, 13), Color.FromArgb(112, 71, 22), Color.FromArgb(178, 126, 49), Color.FromArgb(255, 247, 230), Color.FromArgb(238, 202, 142), Color.FromArgb(255, 171, 45)),
                new AppTheme("ラベンダー", Color.FromArgb(43, 32, 71), Color.FromArgb(69, 51, 110), Color.FromArgb(128, 104, 176), Color.FromArgb(250, 244, 255), Color.FromArgb(207, 190, 231), Color.FromArgb(171, 113, 255))
            };
        }
    }
    /// <summary>
    /// Sorts list items by column, keeping folders ahead of files.
    /// </summary>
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
            // Folders always sort before files, whichever the direction. The direction flip at the
            // end is applied only after this step, so folders-first is kept even when descending.
            bool xDir = dataX != null && dataX.IsDirectory;
            bool yDir = dataY != null && dataY.IsDirectory;
            if (xDir != yDir)
                return xDir ? -1 : 1;

            int result;
            // Column 2 is size and column 3 is modified time. These compare the stored values, not
            // the formatted text, so "9 KB" does not sort after "10 KB".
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
            // A missing sub-item compares as an empty string and does not throw.
            return column < item.SubItems.Count ? item.SubItems[column].Text : "";
        }

        /// <summary>
        /// Items with no FileItemData fall back to the file at the path held in Tag. Missing or
        /// unreadable files give -1, so they sort below empty files.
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
            // Items without data use MinValue, so they sort as the oldest.
            return data != null ? data.LastWriteTime : DateTime.MinValue;
        }

        private static int CompareLong(long a, long b)
        {
            return a < b ? -1 : (a > b ? 1 : 0);
        }
    }
    class ShellFileOperationResult
    {
        public int ErrorCode;
        public bool Cancelled;

        public ShellFileOperationResult(int errorCode, bool cancelled)
        {
            ErrorCode = errorCode;
            Cancelled = cancelled;
        }
    }
    static class ShellFileOperation
    {
        private const uint FO_COPY = 0x0002;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT32 lpFileOp);

        /// <summary>
        /// Field order and Unicode marshalling must match the native struct exactly, or the call
        /// reads wrong offsets.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        /// <summary>
        /// The same struct as a 32-bit process sees it: there shellapi.h packs it to one byte, so
        /// fAnyOperationsAborted follows fFlags with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        private struct SHFILEOPSTRUCT32
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        public static ShellFileOperationResult CopyToFolder(IntPtr owner, string[] sources, string destinationFolder)
        {
            SHFILEOPSTRUCT op = new SHFILEOPSTRUCT();
            op.hwnd = owner;
            op.wFunc = FO_COPY;
            op.pFrom = BuildMultiString(sources);
            // SHFileOperation reads pTo as a list of paths ended by an empty entry, so the
            // destination needs its own terminator plus an extra one; the marshalled string adds
            // one more null after these.
            op.pTo = destinationFolder + "\0\0";
            // Zero flags keep the shell's default behaviour: the progress dialog and its
            // confirmation and conflict prompts are shown to the user over the owner window.
            op.fFlags = 0;

            // A nonzero return is a shell error code. When the user cancels, fAnyOperationsAborted
            // comes back set, so callers must check both fields.
            int result;
            if (IntPtr.Size == 4)
            {
                SHFILEOPSTRUCT32 op32 = new SHFILEOPSTRUCT32();
                op32.hwnd = op.hwnd;
                op32.wFunc = op.wFunc;
                op32.pFrom = op.pFrom;
                op32.pTo = op.pTo;
                op32.fFlags = op.fFlags;
                result = SHFileOperation(ref op32);
                op.fAnyOperationsAborted = op32.fAnyOperationsAborted;
            }
            else
                result = SHFileOperation(ref op);
            // op is passed by ref, so fAnyOperationsAborted here holds the value written back by
            // the call.
            return new ShellFileOperationResult(result, op.fAnyOperationsAborted);
        }

        private static string BuildMultiString(IEnumerable<string> values)
        {
            // pFrom must be a double-null-terminated list: each path is separated by a single null
            // and the list ends with two. For sources "a" and "b" this builds "a\0b\0\0". An empty
            // array yields just "\0\0", an empty list.
            return string.Join("\0", values.ToArray()) + "\0\0";
        }
    }
    class MediaViewerControl : UserControl
    {
        /// <summary>
        /// Matching is by extension only and ignores case. Image.FromStream still decides whether
        /// the file really decodes.
        /// </summary>
        private static readonly HashSet<string> ImageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tif", ".tiff", ".ico"
        };

        private static readonly HashSet<string> VideoExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            ".mp4", ".mov", ".m4v", ".avi", ".mkv", ".webm", ".wmv", ".mpeg", ".mpg", ".ts", ".mts", ".m2ts"
        };

        private readonly string _path;
        private readonly Color _surface;
        private readonly Color _line;
        private readonly Color _ink;
        private readonly Color _muted;
        private readonly Color _accent;
        private readonly bool _isVideo;
        private Panel _viewerHost;
        private PictureBox _picture;
        private Image _loadedImage;
        private WindowsMediaPlayerHost _playerHost;

        public event EventHandler CloseRequested;

        public MediaViewerControl(string path, Color surface, Color line, Color ink, Color muted, Color accent)
        {
            _path = path;
            _surface = surface;
            _line = line;
            _ink = ink;
            _muted = muted;
            _accent = accent;
            _isVideo = IsVideoFile(path);
            this.Text = Path.GetFileName(path);
            this.BackColor = _surface;
            this.TabStop = true;
            Load += MediaViewerControlLoad;
            Disposed += MediaViewerControlDisposed;
            BuildUi();
        }

        public static bool CanOpen(string path)
        {
            return IsImageFile(path) || IsVideoFile(path);
        }

        public static bool IsImageFile(string path)
        {
            // File.Exists is checked too, so a deleted file or a folder named like "x.png" is
            // never treated as viewable.
            return !string.IsNullOrEmpty(path) && File.Exists(path) && ImageExtensions.Contains(Path.GetExtension(path));
        }

        public static bool IsVideoFile(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path) && VideoExtensions.Contains(Path.GetExtension(path));
        }

        private void BuildUi()
        {
            var root = new TableLayoutPanel();
            root.Dock = DockStyle.Fill;
            root.RowCount = 2;
            root.ColumnCount = 1;
            root.BackColor = _surface;
            root.Margin = new Padding(0);
            root.Padding = new Padding(0);
            root.RowStyles.Add(new RowStyle(SizeType.Absolute, 36));
            root.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            this.Controls.Add(root);

            var header = new Panel();
            header.Dock = DockStyle.Fill;
            header.BackColor = _surface;
            header.Paint += HeaderPaint;
            root.Controls.Add(header, 0, 0);

            var closeButton = new Button();
            closeButton.Dock = DockStyle.Right;
            closeButton.Width = 42;
            closeButton.Text = "X";
            closeButton.TabStop = false;
            closeButton.FlatStyle = FlatStyle.System;
            closeButton.Click += delegate
            {
                if (CloseRequested != null)
                    CloseRequested(this, EventArgs.Empty);
            };

            var title = new Label();
            title.Dock = DockStyle.Fill;
            title.AutoEllipsis = true;
            title.TextAlign = ContentAlignment.MiddleLeft;
            title.Padding = new Padding(12, 0, 12, 0);
            title.ForeColor = _ink;
            title.Text = Path.GetFileName(_path);
            header.Controls.Add(title);
            header.Controls.Add(closeButton);
            // Docking is applied in reverse z-order, so bringing the button to the front makes it
            // claim the right edge before the title fills the rest.
            closeButton.BringToFront();

            _viewerHost = new Panel();
            _viewerHost.Dock = DockStyle.Fill;
            _viewerHost.BackColor = Color.Black;
            root.Controls.Add(_viewerHost, 0, 1);
        }

        private void HeaderPaint(object sender, PaintEventArgs e)
        {
            Control control = (Control)sender;
            using (Pen pen = new Pen(_line))
                e.Graphics.DrawLine(pen, 0, control.Height - 1, control.Width, control.Height - 1);
            // A 1 px accent stripe is drawn just above the bottom divider line.
            using (SolidBrush brush = new SolidBrush(_accent))
                e.Graphics.FillRectangle(brush, 0, control.Height - 2, control.Width, 1);
        }

        /// <summary>
        /// Media is loaded on Load rather than in the constructor, so the ActiveX host gets a
        /// parented, created window to attach to.
        /// </summary>
        private void MediaViewerControlLoad(object sender, EventArgs e)
        {
            if (_isVideo)
                LoadVideo();
            else
                LoadImage();
        }

        private void LoadImage()
        {
            try
            {
                // The bitmap is copied and the stream closed at once, so the file is not held open
                // while the image is shown. A Bitmap made from a stream needs that stream alive
                // for its whole life. FileShare.ReadWrite lets files that another program still
                // has open be read.
                using (FileStream stream = new FileStream(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (Image source = Image.FromStream(stream))
                    _loadedImage = new Bitmap(source);

                _picture = new PictureBox();
                _picture.Dock = DockStyle.Fill;
                _picture.BackColor = Color.Black;
                _picture.SizeMode = PictureBoxSizeMode.Zoom;
                _picture.Image = _loadedImage;
                _viewerHost.Controls.Add(_picture);
            }
            catch (Exception ex)
            {
                ShowLoadError(ex);
            }
        }

        private void LoadVideo()
        {
            try
            {
                _playerHost = new WindowsMediaPlayerHost();
                ((ISupportInitialize)_playerHost).BeginInit();
                _playerHost.Dock = DockStyle.Fill;
                _playerHost.BackColor = Color.Black;
                _viewerHost.Controls.Add(_playerHost);
                ((ISupportInitialize)_playerHost).EndInit();
                _playerHost.CreateControl();

                object player = _playerHost.Player;
                // The player is driven by late-bound reflection calls, so a misspelled member name
                // only fails at run time. The catch below turns that into the error label.
                SetComProperty(player, "uiMode", "full");
                SetComProperty(player, "stretchToFit", true);
                object settings = GetComProperty(player, "settings");
                if (settings != null)
                    SetComProperty(settings, "autoStart", true);
                // Setting URL is what starts loading, so it comes after autoStart and the display
                // settings.
                SetComProperty(player, "URL", _path);
            }
            catch (Exception ex)
            {
                // A half-built host is disposed so a failed ActiveX control is not left behind in
                // the viewer panel.
                if (_playerHost != null)
                {
                    _playerHost.Dispose();
                    _playerHost = null;
                }
                ShowLoadError(ex);
            }
        }

        private void ShowLoadError(Exception ex)
        {
            // Clearing first removes any partly added picture or player before the message is
            // shown.
            _viewerHost.Controls.Clear();
            Label message = new Label();
            message.Dock = DockStyle.Fill;
            message.TextAlign = ContentAlignment.MiddleCenter;
            message.ForeColor = _muted;
            message.BackColor = _surface;
            message.Padding = new Padding(18);
            message.Text = "ウィンドウ内で開けませんでした。" + Environment.NewLine + ex.Message;
            _viewerHost.Controls.Add(message);
        }

        /// <summary>
        /// Escape closes the viewer only while this control has focus. TabStop was set so it can
        /// take focus.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape)
            {
                if (CloseRequested != null)
                    CloseRequested(this, EventArgs.Empty);
                e.Handled = true;
            }
        }

        /// <summary>
        /// close is called so playback stops and the file is released before the control goes away.
        /// Errors are swallowed because teardown must not throw. The bitmap copy is owned here and
        /// freed here.
        /// </summary>
        private void MediaViewerControlDisposed(object sender, EventArgs e)
        {
            try
            {
                if (_playerHost != null)
                    InvokeComMethod(_playerHost.Player, "close");
            }
            catch
            {
            }

            if (_loadedImage != null)
            {
                _loadedImage.Dispose();
                _loadedImage = null;
            }
        }

        private static object GetComProperty(object target, string name)
        {
            if (target == null)
                return null;
            return target.GetType().InvokeMember(name, System.Reflection.BindingFlags.GetProperty, null, target, null);
        }

        private static void SetComProperty(object target, string name, object value)
        {
            if (target == null)
                return;
            target.GetType().InvokeMember(name, System.Reflection.BindingFlags.SetProperty, null, target, new object[] { value });
        }

        private static void InvokeComMethod(object target, string name)
        {
            if (target == null)
                return;
            target.GetType().InvokeMember(name, System.Reflection.BindingFlags.InvokeMethod, null, target, null);
        }

        private class WindowsMediaPlayerHost : AxHost
        {
            /// <summary>
            /// The class ID selects the Windows Media Player ActiveX control, which must be
            /// registered on the machine.
            /// </summary>
            public WindowsMediaPlayerHost()
                : base("6BF52A52-394A-11D3-B153-00C04F79FAA6")
            {
            }

            public object Player
            {
                get { return this.GetOcx(); }
            }
        }
    }
}
