/*
 * Shows one image or video file inside the window, with a header strip holding the file name and a
 * close button. The constructor stores the caller's colours, decides image versus video from the
 * extension, and builds the header and an empty black host panel; the actual loading waits for the
 * Load event. Images are copied into an in-memory bitmap, while videos go into an ActiveX host
 * whose player object is driven through late-bound reflection calls. A load failure replaces the
 * viewer with a message. The close button and Escape only raise CloseRequested for the owner to
 * handle, and disposal closes the player and frees the bitmap.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace MatrixExplorer
{
    class MediaViewerControl : UserControl
    {
        /// <summary>
        /// Case-insensitive, so ".JPG" matches too.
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
        /// <summary>
        /// Fixed at construction. If the file is missing, both checks are false, so LoadImage runs
        /// and shows the error message.
        /// </summary>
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
            // TabStop lets the control take focus so OnKeyDown receives Escape.
            this.TabStop = true;
            Load += MediaViewerControlLoad;
            Disposed += MediaViewerControlDisposed;
            BuildUi();
        }

        public static bool CanOpen(string path)
        {
            return IsImageFile(path) || IsVideoFile(path);
        }

        /// <summary>
        /// Path.GetExtension returns only the last extension with its dot, so "a.tar.png" gives
        /// ".png".
        /// </summary>
        public static bool IsImageFile(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path) && ImageExtensions.Contains(Path.GetExtension(path));
        }

        public static bool IsVideoFile(string path)
        {
            return !string.IsNullOrEmpty(path) && File.Exists(path) && VideoExtensions.Contains(Path.GetExtension(path));
        }

        private void BuildUi()
        {
            // Two rows: a fixed 36-pixel header and the viewer filling the rest.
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
            closeButton.BringToFront();

            _viewerHost = new Panel();
            _viewerHost.Dock = DockStyle.Fill;
            _viewerHost.BackColor = Color.Black;
            root.Controls.Add(_viewerHost, 0, 1);
        }

        /// <summary>
        /// Draws a 1-pixel line in the line colour on the bottom row and a 1-pixel accent stripe
        /// just above it; with a 36-pixel header these fall at y = 35 and y = 34.
        /// </summary>
        private void HeaderPaint(object sender, PaintEventArgs e)
        {
            Control control = (Control)sender;
            using (Pen pen = new Pen(_line))
                e.Graphics.DrawLine(pen, 0, control.Height - 1, control.Width, control.Height - 1);
            using (SolidBrush brush = new SolidBrush(_accent))
                e.Graphics.FillRectangle(brush, 0, control.Height - 2, control.Width, 1);
        }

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
                // The image is copied into a new Bitmap because an image from Image.FromStream
                // needs its stream to stay open. The copy lets both be closed at once, and
                // FileShare.ReadWrite lets the file open even while another process has it open
                // for writing.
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
                // BeginInit/EndInit bracket the setup as the designer does for AxHost controls,
                // and CreateControl makes the underlying object exist before Player is read.
                _playerHost = new WindowsMediaPlayerHost();
                ((ISupportInitialize)_playerHost).BeginInit();
                _playerHost.Dock = DockStyle.Fill;
                _playerHost.BackColor = Color.Black;
                _viewerHost.Controls.Add(_playerHost);
                ((ISupportInitialize)_playerHost).EndInit();
                _playerHost.CreateControl();

                // Properties are set by name through reflection on the late-bound object; if
                // settings comes back null, only autoStart is skipped.
                object player = _playerHost.Player;
                SetComProperty(player, "uiMode", "full");
                SetComProperty(player, "stretchToFit", true);
                object settings = GetComProperty(player, "settings");
                if (settings != null)
                    SetComProperty(settings, "autoStart", true);
                SetComProperty(player, "URL", _path);
            }
            catch (Exception ex)
            {
                // A partly built host is disposed and the field cleared, so disposal later does
                // not try to close it.
                if (_playerHost != null)
                {
                    _playerHost.Dispose();
                    _playerHost = null;
                }
                ShowLoadError(ex);
            }
        }

        /// <summary>
        /// Clears whatever viewer was added before showing the message.
        /// </summary>
        private void ShowLoadError(Exception ex)
        {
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

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            // Escape raises the same CloseRequested as the close button and is marked handled.
            if (e.KeyCode == Keys.Escape)
            {
                if (CloseRequested != null)
                    CloseRequested(this, EventArgs.Empty);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Any failure while closing the player is ignored, so the bitmap below is still released.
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

        /// <summary>
        /// Each helper treats a null target as a no-op, returning null for a get. InvokeMember
        /// binds by name at run time, which for COM objects goes through their dispatch interface.
        /// </summary>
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

        /// <summary>
        /// An AxHost created from a fixed class id; Player hands back the underlying object through
        /// GetOcx, which is why LoadVideo creates the control before reading it.
        /// </summary>
        private class WindowsMediaPlayerHost : AxHost
        {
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
