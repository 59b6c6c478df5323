/*
 * Hosts a grid of up to 4×4 file panes and keeps their layout and preferences in an XML file under
 * the user's application-data folder. The constructor loads that file, forces its values into
 * range, builds the menus, then builds the grid from the saved per-pane states and applies the
 * theme. Menu clicks change the shared Settings object and then rebuild the grid, re-theme or
 * resize icons in every pane, or start a search in the active pane. Panes report path and status
 * changes through events, but only the active pane's reports reach the title bar and status label,
 * and everything is written back when the window closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace MatrixExplorer
{
    internal class MainForm : Form
    {
        /// <summary>
        /// Deserialized once in the constructor and changed in place by the menu handlers;
        /// SaveLayout serializes this same instance.
        /// </summary>
        internal readonly SavedLayout Settings;
        /// <summary>
        /// Kept in row-major order (index = row * Cols + col); BuildGrid fills it that way and
        /// SwapPane relies on it to find neighbours.
        /// </summary>
        internal readonly List<FilePane> Panes = new List<FilePane>();
        internal AppTheme Theme;
        /// <summary>
        /// BuildGrid sets this to the first pane, so it is non-null once the constructor finishes.
        /// </summary>
        internal FilePane ActivePane;
        readonly MenuStrip _menu = new MenuStrip();
        readonly StatusStrip _statusStrip = new StatusStrip();
        readonly ToolStripStatusLabel _statusLabel = new ToolStripStatusLabel();
        readonly TableLayoutPanel _grid = new TableLayoutPanel();

        public MainForm()
        {
            // BuildGrid divides by Rows and Cols, so the stored values are forced into range
            // first: a stored Rows of 0 becomes 1 and 7 becomes 4.
            Settings = LoadLayout(SettingsPath);
            Settings.Rows = Clamp(Settings.Rows, 1, 4);
            Settings.Cols = Clamp(Settings.Cols, 1, 4);
            Settings.IconSizeLevel = Clamp(Settings.IconSizeLevel, 0, 2);
            // An unknown or empty theme name falls back to the first default theme.
            Theme = FindTheme(Settings.ThemeName);

            Text = "MatrixExplorer";
            Font = new Font("Yu Gothic UI", 9F);
            Size = new Size(1280, 800);
            if (Settings.HasWindowBounds)
            {
                // Manual placement is needed, or the saved Bounds would be overridden by the
                // default start position.
                StartPosition = FormStartPosition.Manual;
                Bounds = Settings.WindowBounds;
            }
            // Only the maximized state is restored; SaveLayout never stores Minimized.
            if (Settings.WindowState == FormWindowState.Maximized)
                WindowState = FormWindowState.Maximized;

            _grid.Dock = DockStyle.Fill;
            _statusLabel.Spring = true;
            _statusLabel.TextAlign = ContentAlignment.MiddleLeft;
            _statusStrip.Items.Add(_statusLabel);
            BuildMenus();
            // WinForms docks the last-added control first, so the menu takes the top edge, the
            // status strip the bottom, and the grid fills what remains.
            Controls.Add(_grid);
            Controls.Add(_statusStrip);
            Controls.Add(_menu);
            MainMenuStrip = _menu;

            BuildGrid(Settings.PaneStates);
            ApplyTheme(Theme);
        }

        internal static string SettingsPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MatrixExplorer", "layout.xml"); }
        }

        /// <summary>
        /// A missing or unreadable file gives the defaults.
        /// </summary>
        internal static SavedLayout LoadLayout(string path)
        {
            try
            {
                // The using block closes the file before the result is returned.
                using (FileStream stream = File.OpenRead(path))
                    return (SavedLayout)new XmlSerializer(typeof(SavedLayout)).Deserialize(stream);
            }
            catch (Exception)
            {
                return new SavedLayout();
            }
        }

        internal void SaveLayout()
        {
            // A minimized window is stored as Normal so the next start does not open minimized.
            Settings.WindowState = WindowState == FormWindowState.Minimized ? FormWindowState.Normal : WindowState;
            // While maximized or minimized, Bounds is not the normal-state rectangle, so
            // RestoreBounds is saved instead and the window returns to its pre-maximize size.
            Settings.WindowBounds = WindowState == FormWindowState.Normal ? Bounds : RestoreBounds;
            Settings.PaneStates = PaneStates();
            // File.Create fails if the folder does not exist, so it is created first.
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsPath));
            // Unlike LoadLayout, write failures here are not caught and propagate out of
            // OnFormClosing.
            using (FileStream stream = File.Create(SettingsPath))
                new XmlSerializer(typeof(SavedLayout)).Serialize(stream, Settings);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // The base call raises FormClosing to handlers first, so the layout is saved only when
            // the close goes ahead.
            base.OnFormClosing(e);
            if (!e.Cancel)
                SaveLayout();
        }

        /// <summary>
        /// Only ready fixed drives are returned; removable, network and optical drives are skipped.
        /// SearchRecentOnAllDrives uses this when no roots are configured.
        /// </summary>
        public static string[] GetFixedDriveRoots()
        {
            List<string> roots = new List<string>();
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.DriveType == DriveType.Fixed && drive.IsReady)
                    roots.Add(drive.RootDirectory.FullName);
            }
            return roots.ToArray();
        }

        /// <summary>
        /// Example: Clamp(5, 1, 4) gives Math.Min(4, 5) = 4 and then Math.Max(1, 4) = 4; Clamp(0,
        /// 1, 4) gives 1.
        /// </summary>
        public static int Clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }

        /// <summary>
        /// Builds a fresh default list on each call and matches names exactly.
        /// </summary>
        static AppTheme FindTheme(string name)
        {
            List<AppTheme> themes = AppTheme.CreateDefaults();
            foreach (AppTheme theme in themes)
            {
                if (theme.Name == name)
                    return theme;
            }
            return themes[0];
        }

        /// <summary>
        /// Each menu item's Tag holds the value it stands for. Click handlers read the value back
        /// from the sender, and CheckCurrent compares tags with the current setting whenever a
        /// submenu opens, so the checkmarks always reflect Settings.
        /// </summary>
        void BuildMenus()
        {
            ToolStripMenuItem view = new ToolStripMenuItem("表示");
            ToolStripMenuItem themes = new ToolStripMenuItem("テーマ");
            foreach (AppTheme theme in AppTheme.CreateDefaults())
                themes.DropDownItems.Add(MenuItem(theme.Name, theme.Name, delegate(object sender, EventArgs e) { ApplyTheme(FindTheme((string)((ToolStripItem)sender).Tag)); }));
            themes.DropDownOpening += delegate { CheckCurrent(themes, Theme.Name); };
            view.DropDownItems.Add(themes);

            ToolStripMenuItem layout = new ToolStripMenuItem("レイアウト");
            ToolStripMenuItem rows = new ToolStripMenuItem("行数");
            ToolStripMenuItem cols = new ToolStripMenuItem("列数");
            // The handlers read the row or column count from the sender's Tag rather than from
            // count, because the for-loop variable is shared by every closure and would be 5 by
            // the time any click ran.
            for (int count = 1; count <= 4; count++)
            {
                // Changing rows keeps the current column count, and vice versa.
                rows.DropDownItems.Add(MenuItem(count.ToString(), count, delegate(object sender, EventArgs e) { SetGrid((int)((ToolStripItem)sender).Tag, Settings.Cols); }));
                cols.DropDownItems.Add(MenuItem(count.ToString(), count, delegate(object sender, EventArgs e) { SetGrid(Settings.Rows, (int)((ToolStripItem)sender).Tag); }));
            }
            rows.DropDownOpening += delegate { CheckCurrent(rows, Settings.Rows); };
            cols.DropDownOpening += delegate { CheckCurrent(cols, Settings.Cols); };
            layout.DropDownItems.Add(rows);
            layout.DropDownItems.Add(cols);
            view.DropDownItems.Add(layout);

            ToolStripMenuItem iconSize = new ToolStripMenuItem("アイコンサイズ");
            // The array index is the stored level, matching the 0–2 range clamped in the
            // constructor.
            string[] iconSizeNames = { "中", "大", "特大" };
            for (int level = 0; level < iconSizeNames.Length; level++)
                iconSize.DropDownItems.Add(MenuItem(iconSizeNames[level], level, delegate(object sender, EventArgs e) { SetIconSizeLevel((int)((ToolStripItem)sender).Tag); }));
            iconSize.DropDownOpening += delegate { CheckCurrent(iconSize, Settings.IconSizeLevel); };
            view.DropDownItems.Add(iconSize);

            ToolStripMenuItem tools = new ToolStripMenuItem("ツール");
            tools.DropDownItems.Add(MenuItem("このフォルダーの最近更新", null, delegate { SearchRecentInFolder(); }));
            tools.DropDownItems.Add(MenuItem("全ドライブの最近更新", null, delegate { SearchRecentOnAllDrives(); }));
            tools.DropDownItems.Add(MenuItem("全ドライブ最近更新設定...", null, delegate { EditAllDriveRecentSettings(); }));
            tools.DropDownItems.Add(new ToolStripSeparator());

            ToolStripMenuItem performance = new ToolStripMenuItem("パフォーマンス");
            // These handlers only store a string in Settings; the checkmark matches it against the
            // item tags.
            performance.DropDownItems.Add(MenuItem("標準", "Normal", delegate { Settings.PerformanceMode = "Normal"; }));
            performance.DropDownItems.Add(MenuItem("軽量", "Light", delegate { Settings.PerformanceMode = "Light"; }));
            performance.DropDownOpening += delegate { CheckCurrent(performance, Settings.PerformanceMode); };
            tools.DropDownItems.Add(performance);

            ToolStripMenuItem player = new ToolStripMenuItem("動画プレーヤー");
            player.DropDownItems.Add(MenuItem("埋め込み", "Embedded", delegate { Settings.MediaPlayerMode = "Embedded"; }));
            // The tag "Custom" is checked only after ChooseMediaPlayer has accepted a file and set
            // the mode.
            player.DropDownItems.Add(MenuItem("指定のプレーヤー...", "Custom", delegate { ChooseMediaPlayer(); }));
            player.DropDownOpening += delegate { CheckCurrent(player, Settings.MediaPlayerMode); };
            tools.DropDownItems.Add(player);

            _menu.Items.Add(view);
            _menu.Items.Add(tools);
        }

        static ToolStripMenuItem MenuItem(string text, object tag, EventHandler click)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            item.Tag = tag;
            item.Click += click;
            return item;
        }

        /// <summary>
        /// object.Equals compares boxed ints by value, so a tag of 3 matches Settings.Rows of 3.
        /// Separators fail the cast and are skipped.
        /// </summary>
        static void CheckCurrent(ToolStripMenuItem menu, object current)
        {
            foreach (ToolStripItem item in menu.DropDownItems)
            {
                ToolStripMenuItem choice = item as ToolStripMenuItem;
                if (choice != null)
                    choice.Checked = Equals(choice.Tag, current);
            }
        }

        /// <summary>
        /// Returned in pane order, so index N matches pane number N + 1.
        /// </summary>
        List<PaneSettings> PaneStates()
        {
            List<PaneSettings> states = new List<PaneSettings>();
            foreach (FilePane pane in Panes)
                states.Add(pane.GetSettings());
            return states;
        }

        /// <summary>
        /// Disposes every existing pane and creates rows * cols new ones, giving each the saved
        /// state at the same index. For example, going from 2×2 to 1×3 gives panes 1–3 the old
        /// states 1–3 and drops state 4; panes beyond the saved list get a default PaneSettings.
        /// </summary>
        void BuildGrid(List<PaneSettings> states)
        {
            int rows = Settings.Rows;
            int cols = Settings.Cols;
            // Layout is suspended so the grid is not re-laid out for each cleared style and added
            // pane.
            _grid.SuspendLayout();
            foreach (FilePane old in Panes)
                old.Dispose();
            Panes.Clear();
            _grid.Controls.Clear();
            _grid.RowStyles.Clear();
            _grid.ColumnStyles.Clear();
            _grid.RowCount = rows;
            _grid.ColumnCount = cols;
            // Rows and columns share the space equally; with 3 rows each gets 33.3%.
            for (int row = 0; row < rows; row++)
                _grid.RowStyles.Add(new RowStyle(SizeType.Percent, 100F / rows));
            for (int col = 0; col < cols; col++)
                _grid.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F / cols));

            for (int index = 0; index < rows * cols; index++)
            {
                // Row-major mapping: with 3 columns, index 5 goes to row 1, column 2.
                int row = index / cols;
                int col = index % cols;
                FilePane pane = new FilePane(this);
                pane.Dock = DockStyle.Fill;
                pane.Margin = new Padding(2);
                pane.PaneNumber = index + 1;
                // Each flag says whether a neighbour exists above, below, left and right; a pane
                // in the top row has no neighbour above.
                pane.SetSwapEnabled(row > 0, row < rows - 1, col > 0, col < cols - 1);
                pane.PathChanged += PanePathChanged;
                pane.StatusTextChanged += PaneStatusTextChanged;
                pane.ApplyTheme(Theme);
                pane.ApplySettings(index < states.Count ? states[index] : new PaneSettings());
                Panes.Add(pane);
                _grid.Controls.Add(pane, col, row);
            }
            _grid.ResumeLayout();
            // After every rebuild the first pane becomes active, whichever pane was active before.
            SetActivePane(Panes[0]);
        }

        internal void SetGrid(int rows, int cols)
        {
            // The states are captured before the counts change, because BuildGrid disposes the
            // panes they are read from.
            List<PaneSettings> states = PaneStates();
            Settings.Rows = Clamp(rows, 1, 4);
            Settings.Cols = Clamp(cols, 1, 4);
            BuildGrid(states);
        }

        internal void SetActivePane(FilePane pane)
        {
            ActivePane = pane;
            UpdateTitle();
            _statusLabel.Text = pane.StatusText;
        }

        void UpdateTitle()
        {
            // An empty path shows just the application name.
            Text = ActivePane.CurrentPath.Length == 0 ? "MatrixExplorer" : "MatrixExplorer - " + ActivePane.CurrentPath;
        }

        /// <summary>
        /// Events from inactive panes are ignored; their path and status appear once SetActivePane
        /// reads them directly.
        /// </summary>
        void PanePathChanged(object sender, PathEventArgs e)
        {
            if (sender == ActivePane)
                UpdateTitle();
        }

        void PaneStatusTextChanged(object sender, TextEventArgs e)
        {
            if (sender == ActivePane)
                _statusLabel.Text = e.Text;
        }

        /// <summary>
        /// Swaps the pane's whole state with the neighbour one row or column away; the pane
        /// numbers stay with their places.
        /// </summary>
        internal void SwapPane(FilePane pane, int rowStep, int colStep)
        {
            // Example with 3 columns: index 4 is row 1, column 1; a colStep of +1 gives column 2
            // and the neighbour at index 5. A target outside the grid returns without change.
            int index = Panes.IndexOf(pane);
            int row = index / Settings.Cols + rowStep;
            int col = index % Settings.Cols + colStep;
            if (row < 0 || row >= Settings.Rows || col < 0 || col >= Settings.Cols)
                return;
            FilePane other = Panes[row * Settings.Cols + col];
            // The pane's own state is captured before it is overwritten by the neighbour's.
            PaneSettings mine = pane.GetSettings();
            pane.ApplySettings(other.GetSettings());
            other.ApplySettings(mine);
            // Mono's TabControl takes the focus when its tabs are set, which made the neighbour active.
            SetActivePane(pane);
        }

        /// <summary>
        /// Storing the name in Settings makes the choice persist through SaveLayout.
        /// </summary>
        internal void ApplyTheme(AppTheme theme)
        {
            Theme = theme;
            Settings.ThemeName = theme.Name;
            BackColor = theme.Background;
            _grid.BackColor = theme.Background;
            _menu.Renderer = new CleanToolStripRenderer(theme.Line, theme.Accent);
            _statusStrip.Renderer = new CleanToolStripRenderer(theme.Line, theme.Accent);
            foreach (FilePane pane in Panes)
                pane.ApplyTheme(theme);
        }

        /// <summary>
        /// The level is not clamped here; the menu only offers 0–2.
        /// </summary>
        internal void SetIconSizeLevel(int level)
        {
            Settings.IconSizeLevel = level;
            foreach (FilePane pane in Panes)
                pane.ApplyIconSize();
        }

        /// <summary>
        /// Cancelling the dialog leaves both the path and the mode unchanged, so Custom is only
        /// selected together with a path.
        /// </summary>
        void ChooseMediaPlayer()
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = "動画プレーヤーを選択";
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                Settings.CustomMediaPlayerPath = dialog.FileName;
                Settings.MediaPlayerMode = "Custom";
            }
        }

        /// <summary>
        /// The cutoff is now minus AllDriveRecentDays, so a value of 7 finds items changed in the
        /// past week. The request is built before the search starts, so settings changed later do
        /// not affect a running search.
        /// </summary>
        internal void SearchRecentInFolder()
        {
            RecentUpdatedRequest request = new RecentUpdatedRequest(ActivePane.CurrentPath, DateTime.Now.AddDays(-Settings.AllDriveRecentDays), Settings.AllDriveRecentMaxResults);
            ActivePane.StartSearch(delegate { return SearchEngine.FindRecentUpdated(request); });
        }

        internal void SearchRecentOnAllDrives()
        {
            // Configured roots take priority; otherwise every ready fixed drive present at this
            // moment is searched.
            string[] roots = Settings.AllDriveRecentRoots.Count > 0 ? Settings.AllDriveRecentRoots.ToArray() : GetFixedDriveRoots();
            RecentUpdatedRequest request = new RecentUpdatedRequest(ActivePane.CurrentPath, DateTime.Now.AddDays(-Settings.AllDriveRecentDays), Settings.AllDriveRecentMaxResults,
                roots, Settings.AllDriveRecentExtensions.ToArray(), Settings.AllDriveRecentIncludeFolders);
            ActivePane.StartSearch(delegate { return SearchEngine.FindRecentUpdated(request); });
        }

        /// <summary>
        /// Settings change only when the dialog returns OK, and the lists are copied from the
        /// dialog's selections rather than shared with it.
        /// </summary>
        void EditAllDriveRecentSettings()
        {
            using (AllDriveRecentSettingsForm dialog = new AllDriveRecentSettingsForm(Settings.AllDriveRecentRoots, Settings.AllDriveRecentDays,
                Settings.AllDriveRecentMaxResults, Settings.AllDriveRecentExtensions, Settings.AllDriveRecentIncludeFolders))
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                Settings.AllDriveRecentRoots = new List<string>(dialog.SelectedRoots);
                Settings.AllDriveRecentDays = dialog.Days;
                Settings.AllDriveRecentMaxResults = dialog.MaxResults;
                Settings.AllDriveRecentExtensions = new List<string>(dialog.SelectedExtensions);
                Settings.AllDriveRecentIncludeFolders = dialog.IncludeFolders;
            }
        }
    }
}
