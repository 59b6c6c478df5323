/*
 * A file browser pane made of a navigation strip with an address box, a tool strip with a filter
 * and menus, folder tabs, an optional folder tree and a file list that a media viewer can cover.
 * Folder reads, recursive searches and icon lookups run on pool threads and post their results
 * back through BeginInvoke. Each request takes a new value of _generation, and any result whose
 * value is no longer current is dropped, so only the newest request updates the screen. Tab, view,
 * sort and path state is saved and restored through PaneSettings, while colours and icon size come
 * from the owning form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;

namespace MatrixExplorer
{
    internal class FilePane : UserControl
    {
        /// <summary>
        /// Menu order of the view modes; SetViewMode falls back to the fourth entry when a name is
        /// not found.
        /// </summary>
        static readonly ViewModeTag[] ViewModes =
        {
            new ViewModeTag("大アイコン", View.LargeIcon),
            new ViewModeTag("小アイコン", View.SmallIcon),
            new ViewModeTag("一覧", View.List),
            new ViewModeTag("詳細", View.Details),
            new ViewModeTag("並べて表示", View.Tile)
        };
        /// <summary>
        /// Large icon edge in pixels, indexed by the owner's IconSizeLevel of 0, 1 or 2.
        /// </summary>
        static readonly int[] LargeIconSizes = { 32, 48, 96 };

        readonly MainForm _owner;
        readonly ToolStrip _navBar = new ToolStrip();
        readonly ToolStrip _toolBar = new ToolStrip();
        readonly WideToolStripTextBox _address = new WideToolStripTextBox();
        readonly WideToolStripTextBox _filter = new WideToolStripTextBox();
        readonly TabControl _tabs = new TabControl();
        readonly SplitContainer _split = new SplitContainer();
        readonly TreeView _tree = new TreeView();
        readonly PaneNumberListView _list = new PaneNumberListView();
        readonly ImageList _smallImages = new ImageList();
        /// <summary>
        /// Icon bitmaps by image key: "folder", "file", a lower-case extension, or a full path for
        /// files that carry their own icon. Both image lists are rebuilt from this map.
        /// </summary>
        readonly Dictionary<string, ShellIconBitmaps> _icons = new Dictionary<string, ShellIconBitmaps>();
        /// <summary>
        /// Back and forward history stacks; the last element of each is the next folder to visit.
        /// </summary>
        readonly List<string> _back = new List<string>();
        readonly List<string> _forward = new List<string>();
        readonly ToolStripButton _backButton;
        readonly ToolStripButton _forwardButton;
        readonly ToolStripButton[] _swapButtons;
        readonly ToolStripDropDownButton _starMenu;
        readonly ToolStripDropDownButton _viewMenu;
        readonly ToolStripDropDownButton _sortMenu;
        MediaViewerControl _viewer;
        string _path = "";
        string _status = "";
        string _viewMode;
        int _sortColumn;
        bool _sortAscending = true;
        /// <summary>
        /// Bumped by every folder load and every search. Background results carry the value they
        /// started with and are ignored once it has moved on.
        /// </summary>
        int _generation;
        /// <summary>
        /// Set while code adds, removes or selects tabs, so that SelectedIndexChanged does not
        /// start a folder load.
        /// </summary>
        bool _updatingTabs;

        public event EventHandler<PathEventArgs> PathChanged;
        public event EventHandler<TextEventArgs> StatusTextChanged;

        public FilePane(MainForm owner)
        {
            _owner = owner;

            // Back and Forward load the top of their stack; ShowDirectory moves the entries
            // between stacks only after the read succeeds.
            _backButton = AddButton(_navBar, "戻る", NavIcons.Back(), delegate { LoadFolder(_back[_back.Count - 1], -1); });
            _forwardButton = AddButton(_navBar, "進む", NavIcons.Forward(), delegate { LoadFolder(_forward[_forward.Count - 1], 1); });
            AddButton(_navBar, "上へ", NavIcons.Up(), delegate { LoadFolder(ParentOf(_path), 0); });
            AddButton(_navBar, "コンピューター", NavIcons.Computer(), delegate { LoadFolder("", 0); });
            AddButton(_navBar, "デスクトップ", NavIcons.Desktop(), delegate { LoadFolder(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), 0); });
            AddButton(_navBar, "最新の情報に更新", NavIcons.Refresh(), delegate { Reload(); });
            _address.ToolTipText = "アドレス";
            _address.Spring = true;
            _address.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode != Keys.Enter)
                    return;
                e.SuppressKeyPress = true;
                LoadFolder(_address.Text.Trim(), 0);
            };
            _navBar.Items.Add(_address);
            AddButton(_navBar, "移動", NavIcons.Go(), delegate { LoadFolder(_address.Text.Trim(), 0); });

            _filter.ToolTipText = "フィルター (Enter でサブフォルダーも検索)";
            // Each text change re-reads the folder with the new name filter, while Enter runs a
            // search that includes subfolders.
            _filter.TextChanged += delegate { Reload(); };
            _filter.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode != Keys.Enter)
                    return;
                e.SuppressKeyPress = true;
                SearchText(_filter.Text);
            };
            _toolBar.Items.Add(_filter);
            // Opens a tab on the current folder and selects it without a reload, since that folder
            // is already shown.
            AddButton(_toolBar, "新しいタブ", NavIcons.Plus(), delegate
            {
                _updatingTabs = true;
                _tabs.SelectedTab = AddTab(_path);
                _updatingTabs = false;
            });
            AddButton(_toolBar, "お気に入りに追加", NavIcons.StarPlus(), delegate { AddFavorite(); });
            _starMenu = AddDropDown(_toolBar, "お気に入り", NavIcons.Star());
            _starMenu.DropDownOpening += delegate { FillFavoritesMenu(); };
            AddButton(_toolBar, "フォルダーツリー", NavIcons.Tree(), delegate { ToggleTree(); });
            _viewMenu = AddDropDown(_toolBar, "表示", NavIcons.ViewMenu());
            foreach (ViewModeTag mode in ViewModes)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(mode.Name);
                item.Tag = mode;
                // The mode is read back from the clicked item's Tag rather than from the loop
                // variable.
                item.Click += delegate(object sender, EventArgs e) { SetViewMode(((ViewModeTag)((ToolStripItem)sender).Tag).Name); };
                _viewMenu.DropDownItems.Add(item);
            }
            _sortMenu = AddDropDown(_toolBar, "並べ替え", NavIcons.Sort());
            _sortMenu.DropDownOpening += delegate { FillSortMenu(); };
            // Order matters: SetSwapEnabled sets these by index as up, down, left, right.
            _swapButtons = new ToolStripButton[]
            {
                AddButton(_toolBar, "上のペインと入れ替え", NavIcons.SwapUp(), delegate { _owner.SwapPane(this, -1, 0); }),
                AddButton(_toolBar, "下のペインと入れ替え", NavIcons.SwapDown(), delegate { _owner.SwapPane(this, 1, 0); }),
                AddButton(_toolBar, "左のペインと入れ替え", NavIcons.SwapLeft(), delegate { _owner.SwapPane(this, 0, -1); }),
                AddButton(_toolBar, "右のペインと入れ替え", NavIcons.SwapRight(), delegate { _owner.SwapPane(this, 0, 1); })
            };

            _tabs.Dock = DockStyle.Top;
            _tabs.Height = 24;
            _tabs.SelectedIndexChanged += delegate
            {
                if (!_updatingTabs && _tabs.SelectedTab != null)
                    LoadFolder((string)_tabs.SelectedTab.Tag, 0);
            };
            _tabs.MouseUp += TabsMouseUp;

            _list.Dock = DockStyle.Fill;
            _list.FullRowSelect = true;
            _list.HideSelection = false;
            _list.AllowDrop = true;
            _list.Columns.Add("名前", 220);
            _list.Columns.Add("種類", 110);
            _list.Columns.Add("サイズ", 90, HorizontalAlignment.Right);
            _list.Columns.Add("更新日時", 130);
            _smallImages.ColorDepth = ColorDepth.Depth32Bit;
            _smallImages.ImageSize = new Size(16, 16);
            _list.SmallImageList = _smallImages;
            _list.DoubleClick += delegate { OpenSelected(); };
            _list.KeyDown += ListKeyDown;
            // Clicking the sorted column flips its direction, and a new column starts ascending.
            // For example, when sorted by size ascending, a click on size gives descending and a
            // click on date then gives date ascending.
            _list.ColumnClick += delegate(object sender, ColumnClickEventArgs e) { SetSort(e.Column, e.Column == _sortColumn ? !_sortAscending : true); };
            // Dragging offers the selected paths as a file drop for copying.
            _list.ItemDrag += delegate
            {
                string[] paths = SelectedPaths();
                if (paths.Length > 0)
                    _list.DoDragDrop(new DataObject(DataFormats.FileDrop, paths), DragDropEffects.Copy);
            };
            _list.DragEnter += delegate(object sender, DragEventArgs e)
            {
                e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            };
            // A drop copies the dropped paths into the current folder.
            _list.DragDrop += delegate(object sender, DragEventArgs e) { CopyHere((string[])e.Data.GetData(DataFormats.FileDrop)); };

            _tree.Dock = DockStyle.Fill;
            _tree.Sorted = true;
            _tree.HideSelection = false;
            _tree.BeforeExpand += TreeBeforeExpand;
            _tree.AfterSelect += delegate(object sender, TreeViewEventArgs e) { LoadFolder((string)e.Node.Tag, 0); };

            _split.Dock = DockStyle.Fill;
            // The tree starts hidden and is filled by ToggleTree the first time it is shown.
            _split.Panel1Collapsed = true;
            _split.Panel1.Controls.Add(_tree);
            _split.Panel2.Controls.Add(_list);

            Controls.Add(_split);
            Controls.Add(_tabs);
            Controls.Add(_toolBar);
            Controls.Add(_navBar);
            // Focus, or a click on the bars or tabs, makes this the owner's active pane.
            Enter += delegate { _owner.SetActivePane(this); };
            _navBar.MouseDown += delegate { _owner.SetActivePane(this); };
            _toolBar.MouseDown += delegate { _owner.SetActivePane(this); };
            _tabs.MouseDown += delegate { _owner.SetActivePane(this); };

            // Folders get a drawn icon at all four sizes; "file" is the generic key and has no
            // bitmaps of its own.
            _icons["folder"] = new ShellIconBitmaps(FolderBitmap(16), FolderBitmap(32), FolderBitmap(48), FolderBitmap(96));
            _icons["file"] = new ShellIconBitmaps(null, null, null, null);
            ApplyIconSize();
        }

        public int PaneNumber
        {
            get { return _list.PaneNumber; }
            set { _list.PaneNumber = value; }
        }

        public string CurrentPath
        {
            get { return _path; }
        }

        public string StatusText
        {
            get { return _status; }
        }

        /// <summary>
        /// Buttons show only their image, so the text serves as the tool tip.
        /// </summary>
        static ToolStripButton AddButton(ToolStrip strip, string text, Bitmap image, EventHandler click)
        {
            ToolStripButton button = new ToolStripButton(text, image, click);
            button.DisplayStyle = ToolStripItemDisplayStyle.Image;
            strip.Items.Add(button);
            return button;
        }

        static ToolStripDropDownButton AddDropDown(ToolStrip strip, string text, Bitmap image)
        {
            ToolStripDropDownButton button = new ToolStripDropDownButton(text, image);
            button.DisplayStyle = ToolStripItemDisplayStyle.Image;
            strip.Items.Add(button);
            return button;
        }

        static Bitmap FolderBitmap(int size)
        {
            Bitmap bitmap = new Bitmap(size, size);
            using (Graphics g = Graphics.FromImage(bitmap))
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(232, 184, 64)))
            {
                // Drawing uses a 16-unit grid scaled to the target size; at 48 px each unit is 3
                // px.
                g.ScaleTransform(size / 16F, size / 16F);
                g.FillRectangle(brush, 1, 2, 6, 2);
                g.FillRectangle(brush, 1, 4, 14, 10);
            }
            return bitmap;
        }

        void SetStatus(string text)
        {
            _status = text;
            if (StatusTextChanged != null)
                StatusTextChanged(this, new TextEventArgs(text));
        }

        void PostToUi(MethodInvoker action)
        {
            try
            {
                BeginInvoke(action);
            }
            catch (InvalidOperationException)
            {
                // The pane was closed before the work ended; nobody waits for the result.
            }
        }

        /// <summary>
        /// An empty path means the drive list. A root such as C:\ has no parent, so it also leads
        /// to the drive list.
        /// </summary>
        static string ParentOf(string path)
        {
            if (path.Length == 0)
                return "";
            DirectoryInfo parent = new DirectoryInfo(path).Parent;
            return parent == null ? "" : parent.FullName;
        }

        static string TabTitle(string path)
        {
            if (path.Length == 0)
                return "コンピューター";
            // Separators are trimmed first so a path that ends in one still yields its last
            // folder: D:\Photos\ gives Photos. If no name is left, the whole path becomes the
            // title.
            string name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
            return name.Length == 0 ? path : name;
        }

        void Reload()
        {
            LoadFolder(_path, 0);
        }

        /// <summary>
        /// historyStep is -1 for Back, 1 for Forward and 0 for any other move; the history and the
        /// path change only once the folder has been read.
        /// </summary>
        internal void LoadFolder(string path, int historyStep)
        {
            // The filter is captured now, so typing during the read does not change which entries
            // this request returns.
            LoadDirectoryRequest request = new LoadDirectoryRequest(path, _filter.Text, ++_generation);
            ThreadPool.QueueUserWorkItem(delegate
            {
                LoadDirectoryResult result = null;
                string error = null;
                try
                {
                    result = ReadDirectory(request);
                }
                catch (Exception ex)
                {
                    // Only the message travels back, and ShowDirectory puts it in the status text.
                    error = ex.Message;
                }
                PostToUi(delegate { ShowDirectory(request, result, error, historyStep); });
            });
        }

        static LoadDirectoryResult ReadDirectory(LoadDirectoryRequest request)
        {
            List<FileItemData> items = new List<FileItemData>();
            // An empty path lists the drives; drives that are not ready are skipped.
            if (request.PathValue.Length == 0)
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady)
                        items.Add(new FileItemData(drive.RootDirectory.FullName, drive.Name, true, "", drive.RootDirectory.LastWriteTime));
                }
            }
            else
            {
                foreach (FileSystemInfo entry in new DirectoryInfo(request.PathValue).GetFileSystemInfos())
                {
                    // Keeps names that contain the filter, ignoring case; an empty filter keeps
                    // every entry.
                    if (entry.Name.IndexOf(request.Filter, StringComparison.OrdinalIgnoreCase) >= 0)
                        items.Add(ToItemData(entry, entry.Name));
                }
            }
            // The entries are presorted by kind and then name before the list applies its own
            // sorter.
            items.Sort(FileItemData.ByKindThenName);
            return new LoadDirectoryResult(request.PathValue, request.Filter, request.Generation, items);
        }

        static FileItemData ToItemData(FileSystemInfo entry, string name)
        {
            FileInfo file = entry as FileInfo;
            if (file == null)
                return new FileItemData(entry.FullName, name, true, "", entry.LastWriteTime);
            return new FileItemData(file.FullName, name, false, file.Extension, file.LastWriteTime, file.Length);
        }

        void ShowDirectory(LoadDirectoryRequest request, LoadDirectoryResult result, string error, int historyStep)
        {
            // A later load or search has started, so this result is stale.
            if (request.Generation != _generation)
                return;
            if (result == null)
            {
                // On failure the address box reverts to the folder still shown, and the history is
                // left untouched.
                _address.Text = _path;
                SetStatus(string.Format("{0} を開けません: {1}", request.PathValue, error));
                return;
            }
            // Trace: at A, opening B with step 0 gives back [A] and forward []. Back with step -1
            // then pops A, pushes B onto forward and shows A. Reloading the same folder with step
            // 0 leaves both stacks alone.
            if (historyStep < 0)
            {
                _back.RemoveAt(_back.Count - 1);
                _forward.Add(_path);
            }
            else if (historyStep > 0)
            {
                _forward.RemoveAt(_forward.Count - 1);
                _back.Add(_path);
            }
            else if (result.PathValue != _path)
            {
                _back.Add(_path);
                _forward.Clear();
            }
            _backButton.Enabled = _back.Count > 0;
            _forwardButton.Enabled = _forward.Count > 0;
            _path = result.PathValue;
            _address.Text = _path;
            if (_tabs.SelectedTab != null)
            {
                // The selected tab remembers the folder, so switching back to it later reloads the
                // same place.
                _tabs.SelectedTab.Tag = _path;
                _tabs.SelectedTab.Text = TabTitle(_path);
            }
            ShowItems(result.Items, result.Generation);
            SetStatus(string.Format("{0} 個の項目", result.Items.Count));
            if (PathChanged != null)
                PathChanged(this, new PathEventArgs(_path));
        }

        void ShowItems(List<FileItemData> items, int generation)
        {
            // A new listing replaces any open viewer.
            CloseViewer();
            List<ListViewItem> rows = new List<ListViewItem>();
            foreach (FileItemData item in items)
            {
                ListViewItem row = new ListViewItem(item.Name, item.IsDirectory ? "folder" : "file");
                // The kind text is the upper-case extension followed by the word for file; a file
                // with no extension gets just that word after trimming.
                row.SubItems.Add(item.IsDirectory ? "ファイル フォルダー" : (item.Extension.TrimStart('.').ToUpperInvariant() + " ファイル").Trim());
                // Sizes round up to whole KB: 1 byte and 1024 bytes both show 1 KB, and 1025 bytes
                // shows 2 KB. A negative size shows nothing.
                row.SubItems.Add(item.IsDirectory || item.Size < 0 ? "" : string.Format("{0:N0} KB", (item.Size + 1023) / 1024));
                row.SubItems.Add(item.LastWriteTime.ToString("yyyy/MM/dd HH:mm"));
                row.Tag = item;
                rows.Add(row);
            }
            _list.BeginUpdate();
            _list.Items.Clear();
            _list.Items.AddRange(rows.ToArray());
            // Applies the current column sorter to the new rows.
            _list.Sort();
            _list.EndUpdate();
            // Real file icons are looked up only in Normal performance mode; in any other mode the
            // generic images stay.
            if (_owner.Settings.PerformanceMode == "Normal")
                RequestActualIcons(items, generation);
        }

        /// <summary>
        /// Executables, icons and shortcuts carry their own icon, so they are keyed by path; other
        /// files share one icon per extension.
        /// </summary>
        static string IconKey(FileItemData item)
        {
            string extension = item.Extension.ToLowerInvariant();
            return extension == ".exe" || extension == ".ico" || extension == ".lnk" ? item.PathValue : extension;
        }

        void RequestActualIcons(List<FileItemData> items, int generation)
        {
            List<FileItemData> files = new List<FileItemData>();
            foreach (FileItemData item in items)
            {
                // Skips folders, files with no extension (whose key is empty) and keys that are
                // already cached.
                if (!item.IsDirectory && IconKey(item).Length > 0 && !_icons.ContainsKey(IconKey(item)))
                    files.Add(item);
            }
            if (files.Count == 0)
                return;
            ActualIconRequest request = new ActualIconRequest(generation, files);
            ThreadPool.QueueUserWorkItem(delegate
            {
                List<ActualIconResult> results = new List<ActualIconResult>();
                HashSet<string> keys = new HashSet<string>();
                foreach (FileItemData file in request.Items)
                {
                    string key = IconKey(file);
                    // Several files can share a key, such as two .txt files, and only the first of
                    // them is looked up.
                    if (!keys.Add(key))
                        continue;
                    try
                    {
                        using (Icon icon = Icon.ExtractAssociatedIcon(file.PathValue))
                        {
                            Bitmap medium = icon.ToBitmap();
                            // Only the small and medium bitmaps come from the associated icon; the
                            // larger sizes stay empty.
                            results.Add(new ActualIconResult(file.PathValue, key, new ShellIconBitmaps(new Bitmap(medium, 16, 16), medium, null, null)));
                        }
                    }
                    catch (Exception)
                    {
                        // A file that gives no icon keeps the generic image.
                    }
                }
                ActualIconBatch batch = new ActualIconBatch(request.Generation, results);
                PostToUi(delegate { ShowActualIcons(batch); });
            });
        }

        void ShowActualIcons(ActualIconBatch batch)
        {
            // Icons for a listing that has since been replaced are dropped without being cached.
            if (batch.Generation != _generation)
                return;
            foreach (ActualIconResult result in batch.Results)
                AddIcon(result.Key, result.Bitmaps);
            // Rows were created with the generic key, and any row whose key now has an icon is
            // switched over to it.
            foreach (ListViewItem row in _list.Items)
            {
                FileItemData item = (FileItemData)row.Tag;
                if (!item.IsDirectory && _icons.ContainsKey(IconKey(item)))
                    row.ImageKey = IconKey(item);
            }
        }

        void AddIcon(string key, ShellIconBitmaps bitmaps)
        {
            // A key is added once; later bitmaps for the same key are ignored.
            if (_icons.ContainsKey(key))
                return;
            _icons[key] = bitmaps;
            _smallImages.Images.Add(key, bitmaps.Small);
            _list.LargeImageList.Images.Add(key, LargeBitmap(bitmaps));
        }

        Bitmap LargeBitmap(ShellIconBitmaps bitmaps)
        {
            int level = _owner.Settings.IconSizeLevel;
            // Level 0 uses the medium bitmap, level 1 the large one, and any other level the extra
            // large one.
            return level == 0 ? bitmaps.Medium : level == 1 ? bitmaps.Large : bitmaps.ExtraLarge;
        }

        /// <summary>
        /// Rebuilds both image lists from the icon map at the current size level. The new large
        /// list is installed before the old one is disposed, so the list view is never left holding
        /// a disposed list.
        /// </summary>
        internal void ApplyIconSize()
        {
            int size = LargeIconSizes[_owner.Settings.IconSizeLevel];
            ImageList large = new ImageList();
            large.ColorDepth = ColorDepth.Depth32Bit;
            large.ImageSize = new Size(size, size);
            _smallImages.Images.Clear();
            foreach (KeyValuePair<string, ShellIconBitmaps> pair in _icons)
            {
                _smallImages.Images.Add(pair.Key, pair.Value.Small);
                large.Images.Add(pair.Key, LargeBitmap(pair.Value));
            }
            ImageList old = _list.LargeImageList;
            _list.LargeImageList = large;
            if (old != null)
                old.Dispose();
        }

        void SearchText(string query)
        {
            // The root is taken now, so navigating while the search runs does not move it.
            string root = _path;
            StartSearch(delegate { return SearchEngine.Search(new SearchRequest(root, query)); });
        }

        /// <summary>
        /// Runs a search in the background and shows its results in place of the folder, with
        /// their full paths; the pane's folder stays the same.
        /// </summary>
        internal void StartSearch(Func<List<SearchResult>> search)
        {
            // Taking a new generation drops any folder read still in flight, and a later folder
            // load likewise drops this search.
            int generation = ++_generation;
            SetStatus("検索中...");
            ThreadPool.QueueUserWorkItem(delegate
            {
                List<FileItemData> items = new List<FileItemData>();
                string error = null;
                try
                {
                    foreach (SearchResult result in search())
                    {
                        // Each hit becomes an entry with an empty name, and the pane's folder and
                        // history are not changed.
                        FileSystemInfo entry = result.IsDirectory ? (FileSystemInfo)new DirectoryInfo(result.PathValue) : new FileInfo(result.PathValue);
                        items.Add(ToItemData(entry, ""));
                    }
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }
                PostToUi(delegate
                {
                    if (generation != _generation)
                        return;
                    if (error != null)
                    {
                        SetStatus(error);
                        return;
                    }
                    ShowItems(items, generation);
                    SetStatus(string.Format("{0} 件", items.Count));
                });
            });
        }

        TabPage AddTab(string path)
        {
            TabPage page = new TabPage(TabTitle(path));
            page.Tag = path;
            _tabs.TabPages.Add(page);
            return page;
        }

        void TabsMouseUp(object sender, MouseEventArgs e)
        {
            // Middle-click closes a tab, but the last remaining tab is never closed.
            if (e.Button != MouseButtons.Middle || _tabs.TabCount < 2)
                return;
            for (int index = 0; index < _tabs.TabCount; index++)
            {
                if (_tabs.GetTabRect(index).Contains(e.Location))
                {
                    bool selected = index == _tabs.SelectedIndex;
                    _updatingTabs = true;
                    _tabs.TabPages.RemoveAt(index);
                    _updatingTabs = false;
                    // Closing the selected tab moves the selection to another tab. Because the
                    // selection event was suppressed, that tab's folder is loaded here.
                    if (selected)
                        LoadFolder((string)_tabs.SelectedTab.Tag, 0);
                    return;
                }
            }
        }

        void SetViewMode(string name)
        {
            // Unknown or missing names, such as settings with no saved mode, fall back to the
            // details view.
            ViewModeTag chosen = ViewModes[3];
            foreach (ViewModeTag mode in ViewModes)
            {
                if (mode.Name == name)
                    chosen = mode;
            }
            _viewMode = chosen.Name;
            _list.View = chosen.ViewMode;
            // The check mark follows the chosen tag by reference.
            foreach (ToolStripMenuItem item in _viewMenu.DropDownItems)
                item.Checked = item.Tag == chosen;
        }

        internal void SetSort(int column, bool ascending)
        {
            _sortColumn = column;
            _sortAscending = ascending;
            _list.ListViewItemSorter = new FileListComparer(column, ascending);
            _list.Sort();
        }

        void FillSortMenu()
        {
            // Rebuilt on each open so the checks match the current sort. The column items keep the
            // current direction, and the two direction items keep the current column.
            _sortMenu.DropDownItems.Clear();
            for (int column = 0; column < _list.Columns.Count; column++)
                AddSortItem(_list.Columns[column].Text, new SortMenuTag(column, _sortAscending), column == _sortColumn);
            _sortMenu.DropDownItems.Add(new ToolStripSeparator());
            AddSortItem("昇順", new SortMenuTag(_sortColumn, true), _sortAscending);
            AddSortItem("降順", new SortMenuTag(_sortColumn, false), !_sortAscending);
        }

        void AddSortItem(string text, SortMenuTag tag, bool isChecked)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text);
            item.Tag = tag;
            item.Checked = isChecked;
            item.Click += delegate { SetSort(tag.Column, tag.Ascending); };
            _sortMenu.DropDownItems.Add(item);
        }

        void ToggleTree()
        {
            _split.Panel1Collapsed = !_split.Panel1Collapsed;
            // Drives are added only the first time the tree is shown.
            if (_split.Panel1Collapsed || _tree.Nodes.Count > 0)
                return;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                if (drive.IsReady)
                    _tree.Nodes.Add(FolderNode(drive.RootDirectory.FullName, drive.Name));
            }
        }

        static TreeNode FolderNode(string path, string text)
        {
            TreeNode node = new TreeNode(text);
            node.Tag = path;
            // An empty child gives the node its expander; the real subfolders are read on expand.
            node.Nodes.Add(new TreeNode());
            return node;
        }

        void TreeBeforeExpand(object sender, TreeViewCancelEventArgs e)
        {
            // Only a node whose sole child is the empty placeholder, with a null Tag, gets filled;
            // nodes already read keep their children.
            if (e.Node.Nodes.Count != 1 || e.Node.Nodes[0].Tag != null)
                return;
            // Clearing first means a folder with no subfolders ends with no children and loses its
            // expander.
            e.Node.Nodes.Clear();
            try
            {
                foreach (DirectoryInfo folder in new DirectoryInfo((string)e.Node.Tag).GetDirectories())
                    e.Node.Nodes.Add(FolderNode(folder.FullName, folder.Name));
            }
            catch (Exception ex)
            {
                // An unreadable folder reports its error in the status text and stays empty.
                SetStatus(ex.Message);
            }
        }

        void FillFavoritesMenu()
        {
            _starMenu.DropDownItems.Clear();
            foreach (string path in _owner.Settings.Favorites)
            {
                // The item's ToString gives its path, which both handlers read from the sender.
                FavoritePathMenuItem item = new FavoritePathMenuItem(path, path);
                item.OpenRequested += delegate(object sender, EventArgs e) { LoadFolder(sender.ToString(), 0); };
                item.DeleteRequested += delegate(object sender, EventArgs e) { _owner.Settings.Favorites.Remove(sender.ToString()); };
                _starMenu.DropDownItems.Add(item);
            }
        }

        internal void AddFavorite()
        {
            List<string> favorites = _owner.Settings.Favorites;
            // Paths are compared ignoring case, and the drive list, which has an empty path, is
            // never added.
            bool known = favorites.Exists(delegate(string favorite) { return string.Equals(favorite, _path, StringComparison.OrdinalIgnoreCase); });
            if (_path.Length > 0 && !known)
                favorites.Add(_path);
        }

        string[] SelectedPaths()
        {
            List<string> paths = new List<string>();
            foreach (ListViewItem row in _list.SelectedItems)
                paths.Add(((FileItemData)row.Tag).PathValue);
            return paths.ToArray();
        }

        void ListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                OpenSelected();
            }
            else if (e.KeyCode == Keys.Delete && _list.SelectedItems.Count > 0)
            {
                // Asks before moving items to the recycle bin; deletion runs only on Yes.
                string question = string.Format("{0} 個の項目をごみ箱に移動しますか?", _list.SelectedItems.Count);
                if (MessageBox.Show(this, question, "削除", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    DeleteSelected();
            }
        }

        internal void DeleteSelected()
        {
            try
            {
                // The first failure stops the loop, so later items are left in place; the listing
                // is reloaded either way.
                foreach (ListViewItem row in _list.SelectedItems)
                {
                    FileItemData item = (FileItemData)row.Tag;
                    if (item.IsDirectory)
                        FileSystem.DeleteDirectory(item.PathValue, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                    else
                        FileSystem.DeleteFile(item.PathValue, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "削除", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Reload();
        }

        internal void CopyHere(string[] paths)
        {
            ShellFileOperationResult result = ShellFileOperation.CopyToFolder(FindForm().Handle, paths, _path);
            // A cancel by the user is not reported, but any other nonzero code is shown. The
            // folder is reloaded in every case.
            if (result.ErrorCode != 0 && !result.Cancelled)
                MessageBox.Show(this, string.Format("コピーできませんでした (エラー {0})。", result.ErrorCode), "コピー", MessageBoxButtons.OK, MessageBoxIcon.Error);
            Reload();
        }

        internal void OpenSelected()
        {
            if (_list.SelectedItems.Count == 0)
                return;
            // Only the first selected item is opened.
            FileItemData item = (FileItemData)_list.SelectedItems[0].Tag;
            if (item.IsDirectory)
                LoadFolder(item.PathValue, 0);
            else
                OpenFile(item.PathValue);
        }

        internal void OpenFile(string path)
        {
            SavedLayout settings = _owner.Settings;
            bool video = MediaViewerControl.IsVideoFile(path);
            try
            {
                // Images always open in the viewer. Videos go by MediaPlayerMode to the viewer, to
                // a configured player with the path quoted, or to the shell. All other files go to
                // the shell.
                if (MediaViewerControl.IsImageFile(path) || (video && settings.MediaPlayerMode == "Embedded"))
                {
                    ShowViewer(path);
                }
                else if (video && settings.MediaPlayerMode == "Custom")
                {
                    Process.Start(settings.CustomMediaPlayerPath, "\"" + path + "\"");
                }
                else
                {
                    ProcessStartInfo start = new ProcessStartInfo(path);
                    start.UseShellExecute = true;
                    Process.Start(start);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "開く", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        void ShowViewer(string path)
        {
            CloseViewer();
            AppTheme theme = _owner.Theme;
            _viewer = new MediaViewerControl(path, theme.Surface, theme.Line, theme.Ink, theme.Muted, theme.Accent);
            _viewer.Dock = DockStyle.Fill;
            _viewer.CloseRequested += delegate { CloseViewer(); };
            // The viewer is laid over the list in the same panel and brought to the front.
            _split.Panel2.Controls.Add(_viewer);
            _viewer.BringToFront();
            _viewer.Focus();
        }

        void CloseViewer()
        {
            if (_viewer == null)
                return;
            _viewer.Dispose();
            _viewer = null;
            // Focus returns to the list once the viewer is gone.
            _list.Focus();
        }

        internal void ApplyTheme(AppTheme theme)
        {
            BackColor = theme.Background;
            // Each strip gets its own renderer built from the theme's line and accent colours.
            _navBar.Renderer = new CleanToolStripRenderer(theme.Line, theme.Accent);
            _toolBar.Renderer = new CleanToolStripRenderer(theme.Line, theme.Accent);
            // The address and filter boxes are themed through the controls they host.
            foreach (Control control in new Control[] { _list, _tree, _address.Control, _filter.Control })
            {
                control.BackColor = theme.Surface;
                control.ForeColor = theme.Ink;
            }
        }

        internal void SetSwapEnabled(bool up, bool down, bool left, bool right)
        {
            _swapButtons[0].Enabled = up;
            _swapButtons[1].Enabled = down;
            _swapButtons[2].Enabled = left;
            _swapButtons[3].Enabled = right;
        }

        internal PaneSettings GetSettings()
        {
            PaneSettings settings = new PaneSettings();
            settings.Path = _path;
            settings.ViewMode = _viewMode;
            settings.SortColumn = _sortColumn;
            settings.SortAscending = _sortAscending;
            settings.SelectedTabIndex = _tabs.SelectedIndex;
            // Tab folders are saved in tab order.
            foreach (TabPage page in _tabs.TabPages)
                settings.TabPaths.Add((string)page.Tag);
            return settings;
        }

        /// <summary>
        /// Shows a saved or swapped-in state: its tabs, view and sort, then its folder, with a
        /// fresh history.
        /// </summary>
        internal void ApplySettings(PaneSettings settings)
        {
            _updatingTabs = true;
            _tabs.TabPages.Clear();
            foreach (string path in settings.TabPaths)
                AddTab(path);
            // With no saved tabs, one tab is made for the saved path.
            if (_tabs.TabCount == 0)
                AddTab(settings.Path);
            // The saved tab index is clamped into range, so -1 or a stale index picks the first or
            // the last tab.
            _tabs.SelectedIndex = MainForm.Clamp(settings.SelectedTabIndex, 0, _tabs.TabCount - 1);
            _updatingTabs = false;
            SetViewMode(settings.ViewMode);
            // The sort column is clamped to the four list columns.
            SetSort(MainForm.Clamp(settings.SortColumn, 0, 3), settings.SortAscending);
            _back.Clear();
            _forward.Clear();
            _backButton.Enabled = false;
            _forwardButton.Enabled = false;
            // The path is set directly so the reload below reads it; without a handle,
            // OnHandleCreated does the first read.
            _path = settings.Path;
            if (IsHandleCreated)
                Reload();
        }

        /// <summary>
        /// Background results come back through BeginInvoke, which needs the handle: the first
        /// folder is read once it exists.
        /// </summary>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            Reload();
        }
    }

    /// <summary>
    /// Mono gives a ToolStripTextBox no width of its own, and leaves its text box behind when a
    /// layout moves it; this one is 120 px wide, or with Spring takes the room that the other
    /// items leave, so that it never overflows.
    /// </summary>
    internal class WideToolStripTextBox : ToolStripTextBox
    {
        public bool Spring;

        public override Size GetPreferredSize(Size constrainingSize)
        {
            int width = 120;
            if (Spring && Owner != null)
            {
                // The spring width is the strip's display width less this item's margin, 8 px, and
                // every other item's width and margin. For example, a 500 px strip with margin 4
                // and three 23 px buttons with 2 px margins gives 500 - 4 - 8 - 75 = 413.
                width = Owner.DisplayRectangle.Width - Margin.Horizontal - 8;
                foreach (ToolStripItem item in Owner.Items)
                {
                    if (item != this)
                        width -= item.Width + item.Margin.Horizontal;
                }
            }
            // The width never drops below 60 px, and the height stays the base text box height.
            return new Size(Math.Max(60, width), base.GetPreferredSize(constrainingSize).Height);
        }

        protected override void OnBoundsChanged()
        {
            base.OnBoundsChanged();
            Control.Bounds = Bounds;
        }
    }
}
