/*
 * Holds the settings records, dialog, custom list view and data carriers for a multi-pane file
 * explorer. SavedLayout and PaneSettings are plain field bags describing the window, its grid and
 * each pane. AllDriveRecentSettingsForm is a modal dialog that edits the drive roots, extensions,
 * day range, result cap and folder flag for a recent-files search across drives, and normalizes
 * every extension to a lowercase, dot-prefixed form. PaneNumberListView paints a large pane number
 * into its own background. The request, result and batch classes pair a generation counter with
 * the path, filter, items or icons they describe, and FileItemData supplies a directories-first
 * name comparison.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;

namespace MatrixExplorer
{
  /// <summary>
  /// Field initializers give a new instance its starting values, for example a 2-by-3 grid and a
  /// recent search over 7 days capped at 1000 results.
  /// </summary>
  public class SavedLayout
  {
    public int Rows = 2;
    public int Cols = 3;
    public string ThemeName = "Windows";
    public string MediaPlayerMode = "Embedded";
    public string CustomMediaPlayerPath = "";
    public string PerformanceMode = "Normal";
    public int IconSizeLevel;
    public bool AllDriveRecentIncludeFolders;
    public List<string> AllDriveRecentRoots = new List<string>();
    public int AllDriveRecentDays = 7;
    public int AllDriveRecentMaxResults = 1000;
    public List<string> AllDriveRecentExtensions = new List<string>();
    public Rectangle WindowBounds = Rectangle.Empty;
    public FormWindowState WindowState;
    public List<PaneSettings> PaneStates = new List<PaneSettings>();
    public List<string> Favorites = new List<string>();

    /// <summary>
    /// True only when both width and height are positive, so Rectangle.Empty or a collapsed
    /// rectangle such as 0 by 300 counts as no saved bounds; the position is not checked.
    /// </summary>
    public bool HasWindowBounds
    {
      get { return WindowBounds.Width > 0 && WindowBounds.Height > 0; }
    }
  }


  internal class AllDriveRecentSettingsForm : Form
  {
    public AllDriveRecentSettingsForm(IEnumerable<string> selectedRoots, int days, int maxResults, IEnumerable<string> selectedExtensions, bool includeFolders)
    {
      Text = "全ドライブ最近更新設定";
      StartPosition = FormStartPosition.CenterParent;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = false;
      MinimizeBox = false;
      ClientSize = new Size(520, 560);
      Font = new Font("Yu Gothic UI", 9F);

      // A null or empty root list sets forceAllDrives, so every fixed drive starts checked rather
      // than none.
      HashSet<string> selectedSet = new HashSet<string>(selectedRoots ?? new string[0], StringComparer.OrdinalIgnoreCase);
      bool forceAllDrives = selectedSet.Count == 0;
      // Incoming extensions are normalized before lookup, so a stored "JPG" or "jpg" matches the
      // ".jpg" entry of CommonExtensions.
      HashSet<string> selectedExtensionSet = new HashSet<string>(NormalizeExtensionValues(selectedExtensions), StringComparer.OrdinalIgnoreCase);
      TableLayoutPanel layout = new TableLayoutPanel();
      layout.Dock = DockStyle.Fill;
      layout.Padding = new Padding(12);
      // Row order is drive label, drive list, extension label, extension list, custom text, folder
      // flag, days, result cap, a 10-pixel spacer and the buttons; the two lists share the
      // leftover height 40 to 40.
      layout.RowCount = 10;
      layout.ColumnCount = 2;
      layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45F));
      layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55F));
      layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      layout.RowStyles.Add(new RowStyle(SizeType.Percent, 40F));
      layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      layout.RowStyles.Add(new RowStyle(SizeType.Percent, 40F));
      layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 10F));
      layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
      Controls.Add(layout);

      Label driveLabel = new Label();
      driveLabel.Text = "検索するドライブ";
      driveLabel.AutoSize = true;
      driveLabel.Dock = DockStyle.Fill;
      layout.Controls.Add(driveLabel, 0, 0);
      layout.SetColumnSpan(driveLabel, 2);

      _drives = new CheckedListBox();
      _drives.Dock = DockStyle.Fill;
      _drives.CheckOnClick = true;
      foreach (string root in MainForm.GetFixedDriveRoots())
      {
        // The item object keeps the root so SelectedRoots can read it back; here the displayed
        // label is the root itself.
        int index = _drives.Items.Add(new DriveChoice(root, root));
        _drives.SetItemChecked(index, forceAllDrives || selectedSet.Contains(root));
      }
      layout.Controls.Add(_drives, 0, 1);
      layout.SetColumnSpan(_drives, 2);

      Label extensionLabel = new Label();
      extensionLabel.Text = "検索する拡張子（未選択なら全拡張子）";
      extensionLabel.AutoSize = true;
      extensionLabel.Dock = DockStyle.Fill;
      layout.Controls.Add(extensionLabel, 0, 2);
      layout.SetColumnSpan(extensionLabel, 2);

      _extensions = new CheckedListBox();
      _extensions.Dock = DockStyle.Fill;
      _extensions.CheckOnClick = true;
      foreach (string extension in CommonExtensions)
      {
        int index = _extensions.Items.Add(extension);
        _extensions.SetItemChecked(index, selectedExtensionSet.Contains(extension));
      }
      // Selected extensions missing from CommonExtensions are appended in sorted order and
      // checked, so a saved value such as ".dwg" stays visible and selected instead of being lost.
      foreach (string extension in selectedExtensionSet.OrderBy(delegate(string value) { return value; }))
      {
        if (!CommonExtensions.Any(delegate(string common) { return string.Equals(common, extension, StringComparison.OrdinalIgnoreCase); }))
        {
          int index = _extensions.Items.Add(extension);
          _extensions.SetItemChecked(index, true);
        }
      }
      layout.Controls.Add(_extensions, 0, 3);
      layout.SetColumnSpan(_extensions, 2);

      Label customExtensionLabel = new Label();
      customExtensionLabel.Text = "追加拡張子";
      customExtensionLabel.AutoSize = true;
      customExtensionLabel.Anchor = AnchorStyles.Left;
      layout.Controls.Add(customExtensionLabel, 0, 4);

      _customExtensions = new TextBox();
      _customExtensions.Dock = DockStyle.Fill;
      layout.Controls.Add(_customExtensions, 1, 4);
      _includeFolders = new CheckBox();
      _includeFolders.Text = "フォルダも検索結果に含める";
      _includeFolders.Checked = includeFolders;
      _includeFolders.AutoSize = true;
      _includeFolders.Dock = DockStyle.Fill;
      layout.Controls.Add(_includeFolders, 0, 5);
      layout.SetColumnSpan(_includeFolders, 2);

      Label daysLabel = new Label();
      daysLabel.Text = "検索日数";
      daysLabel.AutoSize = true;
      daysLabel.Anchor = AnchorStyles.Left;
      layout.Controls.Add(daysLabel, 0, 6);

      _days = new NumericUpDown();
      _days.Minimum = 1;
      _days.Maximum = 365;
      // The value is passed through MainForm.Clamp with the same bounds as Minimum and Maximum,
      // because NumericUpDown throws when Value is set outside that range.
      _days.Value = MainForm.Clamp(days, 1, 365);
      _days.Width = 100;
      _days.Anchor = AnchorStyles.Left;
      layout.Controls.Add(_days, 1, 6);

      Label resultsLabel = new Label();
      resultsLabel.Text = "検索ファイル数";
      resultsLabel.AutoSize = true;
      resultsLabel.Anchor = AnchorStyles.Left;
      layout.Controls.Add(resultsLabel, 0, 7);

      _maxResults = new NumericUpDown();
      _maxResults.Minimum = 10;
      _maxResults.Maximum = 10000;
      // The arrows step by 100, so from the minimum of 10 they give 110, 210 and so on.
      _maxResults.Increment = 100;
      _maxResults.Value = MainForm.Clamp(maxResults, 10, 10000);
      _maxResults.Width = 100;
      _maxResults.Anchor = AnchorStyles.Left;
      layout.Controls.Add(_maxResults, 1, 7);

      FlowLayoutPanel buttons = new FlowLayoutPanel();
      buttons.FlowDirection = FlowDirection.RightToLeft;
      buttons.Dock = DockStyle.Fill;
      buttons.AutoSize = true;
      Button ok = new Button();
      ok.Text = "OK";
      ok.Width = 88;
      // The OK result closes the dialog after Click handlers run, which lets OkClick cancel the
      // close by resetting DialogResult.
      ok.DialogResult = DialogResult.OK;
      ok.Click += OkClick;
      buttons.Controls.Add(ok);
      Button cancel = new Button();
      cancel.Text = "キャンセル";
      cancel.Width = 88;
      cancel.DialogResult = DialogResult.Cancel;
      buttons.Controls.Add(cancel);
      layout.Controls.Add(buttons, 0, 9);
      layout.SetColumnSpan(buttons, 2);

      AcceptButton = ok;
      CancelButton = cancel;
    }

    /// <summary>
    /// Returns the Root of each checked DriveChoice in list order, skipping any item of another
    /// type.
    /// </summary>
    public string[] SelectedRoots
    {
      get
      {
        List<string> roots = new List<string>();
        foreach (object item in _drives.CheckedItems)
        {
          DriveChoice choice = item as DriveChoice;
          if (choice != null)
            roots.Add(choice.Root);
        }
        return roots.ToArray();
      }
    }

    public int Days
    {
      // The decimal Value is cast to int, dropping any fractional part.
      get { return (int)_days.Value; }
    }

    public int MaxResults
    {
      get { return (int)_maxResults.Value; }
    }

    /// <summary>
    /// Checked list entries and the parsed custom text are merged and then normalized, so typing
    /// "PNG" while ".png" is checked yields a single ".png"; an empty array means no extension
    /// filter, as the label states.
    /// </summary>
    public string[] SelectedExtensions
    {
      get
      {
        List<string> values = new List<string>();
        foreach (object item in _extensions.CheckedItems)
          values.Add(Convert.ToString(item));
        values.AddRange(ParseExtensionText(_customExtensions.Text));
        return NormalizeExtensionValues(values).ToArray();
      }
    }

    public bool IncludeFolders
    {
      get { return _includeFolders.Checked; }
    }

    /// <summary>
    /// Entries are already lowercase and dot-prefixed, the same form NormalizeExtensionValues
    /// produces, so the case-insensitive lookups in the constructor line up.
    /// </summary>
    static readonly string[] CommonExtensions = new string[]
    {
      ".exe", ".lnk", ".msi", ".bat", ".cmd", ".ps1",
      ".txt", ".csv", ".tsv", ".log", ".md", ".rtf",
      ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx", ".pdf",
      ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".tif", ".tiff", ".ico",
      ".mp4", ".mov", ".avi", ".mkv", ".wmv", ".webm", ".mpg", ".mpeg",
      ".mp3", ".wav", ".m4a", ".flac", ".aac", ".ogg",
      ".zip", ".7z", ".rar", ".tar", ".gz",
      ".cs", ".vb", ".js", ".ts", ".json", ".xml", ".html", ".css", ".py", ".ini", ".yml", ".yaml"
    };

    /// <summary>
    /// CheckedListBox displays ToString, so the label is what the user sees while Root carries the
    /// path back out.
    /// </summary>
    class DriveChoice
    {
      private readonly string _label;
      public string Root;

      public DriveChoice(string root, string label)
      {
        Root = root;
        _label = label;
      }

      public override string ToString()
      {
        return _label;
      }
    }

    /// <summary>
    /// Enter reaches this handler too via AcceptButton; with no drive checked it warns and sets
    /// DialogResult to None, so the dialog stays open and OK never returns an empty root list.
    /// </summary>
    private void OkClick(object sender, EventArgs e)
    {
      if (_drives.CheckedItems.Count == 0)
      {
        MessageBox.Show("検索するドライブを1つ以上選択してください。", "全ドライブ最近更新設定", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        DialogResult = DialogResult.None;
      }
    }

    /// <summary>
    /// Splits on commas, spaces, semicolons, the ideographic comma, tabs and line breaks, dropping
    /// empty pieces; "dwg, .DXF;txt" yields "dwg", ".DXF" and "txt", which are normalized later.
    /// </summary>
    static IEnumerable<string> ParseExtensionText(string text)
    {
      if (string.IsNullOrWhiteSpace(text))
        yield break;
      string[] parts = text.Split(new char[] { ',', ' ', ';', '、', '\r', '\n', '\t' }, StringSplitOptions.RemoveEmptyEntries);
      foreach (string part in parts)
        yield return part;
    }

    /// <summary>
    /// A lazy iterator: it runs only when enumerated, and each enumeration starts with a fresh seen
    /// set. Each value is trimmed, lowercased and given a leading dot, so " DWG " becomes ".dwg";
    /// blanks, a bare "." and later case-insensitive duplicates are dropped, keeping the first
    /// occurrence and the input order.
    /// </summary>
    internal static IEnumerable<string> NormalizeExtensionValues(IEnumerable<string> extensions)
    {
      if (extensions == null)
        yield break;
      HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
      foreach (string raw in extensions)
      {
        if (string.IsNullOrWhiteSpace(raw))
          continue;
        string extension = raw.Trim().ToLowerInvariant();
        if (!extension.StartsWith("."))
          extension = "." + extension;
        // A length of 1 means only the dot is left, and a false return from seen.Add marks a
        // repeat.
        if (extension.Length <= 1 || !seen.Add(extension))
          continue;
        yield return extension;
      }
    }

    private readonly CheckedListBox _drives;
    private readonly CheckedListBox _extensions;
    private readonly TextBox _customExtensions;
    private readonly CheckBox _includeFolders;
    private readonly NumericUpDown _days;
    private readonly NumericUpDown _maxResults;
  }

  /// <summary>
  /// Per-pane state record whose TabPaths and SelectedTabIndex describe that pane's tabs.
  /// </summary>
  public class PaneSettings
  {
    public string Path = "";
    public string ViewMode = "";
    public int SortColumn;
    public bool SortAscending = true;
    public int SelectedTabIndex;
    public List<string> TabPaths = new List<string>();
  }


  /// <summary>
  /// Pairs a view-mode name with the matching ListView View value.
  /// </summary>
  internal class ViewModeTag
  {
    public string Name;
    public View ViewMode;

    public ViewModeTag(string name, View viewMode)
    {
      Name = name;
      ViewMode = viewMode;
    }
  }

  /// <summary>
  /// ListView that draws its pane number as a large translucent figure behind the items.
  /// </summary>
  internal class PaneNumberListView : ListView
  {
    public int PaneNumber
    {
      get { return _paneNumber; }
      set
      {
        // Negative values become 0, which DrawPaneNumber treats as no number; repainting is
        // requested only when the stored value changes.
        int normalized = Math.Max(0, value);
        if (_paneNumber == normalized)
          return;
        _paneNumber = normalized;
        Invalidate();
      }
    }

    protected override void WndProc(ref Message m)
    {
      // Handles WM_ERASEBKGND so the pane number is painted into the background. Returning 1 tells
      // Windows the background is erased, so the base class never repaints over the number.
      if (m.Msg == WM_ERASEBKGND)
      {
        // WParam of this message carries the device context to draw on.
        using (Graphics g = Graphics.FromHdc(m.WParam))
        {
          DrawPaneBackground(g);
        }
        m.Result = new IntPtr(1);
        return;
      }
      base.WndProc(ref m);
    }

    /// <summary>
    /// The background is filled with BackColor here, because the erase message is answered without
    /// the default erase running.
    /// </summary>
    private void DrawPaneBackground(Graphics g)
    {
      using (SolidBrush brush = new SolidBrush(BackColor))
      {
        g.FillRectangle(brush, ClientRectangle);
      }
      DrawPaneNumber(g);
    }

    private void DrawPaneNumber(Graphics g)
    {
      // Nothing is drawn for number 0 or an empty client area, such as a pane collapsed to zero
      // width.
      if (_paneNumber <= 0 || ClientSize.Width <= 0 || ClientSize.Height <= 0)
        return;
      // The pixel size is 38 percent of the shorter client side, but never below 76: a 300 by 200
      // area gives 76, and 500 by 400 gives 152.
      using (Font font = new Font("Georgia", Math.Max(76F, Math.Min(ClientSize.Width, ClientSize.Height) * 0.38F), FontStyle.Bold, GraphicsUnit.Pixel))
      using (SolidBrush brush = new SolidBrush(NumberColor()))
      using (StringFormat format = new StringFormat())
      {
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAliasGridFit;
        format.Alignment = StringAlignment.Center;
        format.LineAlignment = StringAlignment.Center;
        g.DrawString(_paneNumber.ToString(), font, brush, ClientRectangle, format);
      }
    }

    private Color NumberColor()
    {
      // Translucent white on a dark background, and a translucent dark blue-gray on a light one,
      // so the number stays faint but legible.
      return IsDark(BackColor) ? Color.FromArgb(210, 255, 255, 255) : Color.FromArgb(150, 20, 35, 55);
    }

    private static bool IsDark(Color color)
    {
      // Weighted brightness of the color, with green counting most; below 128 counts as dark.
      // Black gives 0 and is dark, white gives 255 and is light, and pure blue gives about 29 and
      // is dark.
      return (color.R * 0.299 + color.G * 0.587 + color.B * 0.114) < 128;
    }

    private const int WM_ERASEBKGND = 0x0014;
    private int _paneNumber;
  }
  /// <summary>
  /// Carries the directory and filter to load, stamped with a generation; a null filter becomes an
  /// empty string.
  /// </summary>
  internal class LoadDirectoryRequest
  {
    public string PathValue;
    public string Filter;
    public int Generation;

    public LoadDirectoryRequest(string path, string filter, int generation)
    {
      PathValue = path;
      Filter = filter ?? "";
      Generation = generation;
    }
  }

  /// <summary>
  /// Echoes the request's path, filter and generation beside the loaded items so the two can be
  /// matched; Items is never null.
  /// </summary>
  internal class LoadDirectoryResult
  {
    public string PathValue;
    public string Filter;
    public int Generation;
    public List<FileItemData> Items;

    public LoadDirectoryResult(string path, string filter, int generation, List<FileItemData> items)
    {
      PathValue = path;
      Filter = filter ?? "";
      Generation = generation;
      Items = items ?? new List<FileItemData>();
    }
  }


  /// <summary>
  /// A generation number paired with the items whose icons are to be loaded; a null list becomes
  /// empty.
  /// </summary>
  internal class ActualIconRequest
  {
    public int Generation;
    public List<FileItemData> Items;

    public ActualIconRequest(int generation, List<FileItemData> items)
    {
      Generation = generation;
      Items = items ?? new List<FileItemData>();
    }
  }

  /// <summary>
  /// Icon results grouped under the generation of the request they answer; Results is never null.
  /// </summary>
  internal class ActualIconBatch
  {
    public int Generation;
    public List<ActualIconResult> Results;

    public ActualIconBatch(int generation, List<ActualIconResult> results)
    {
      Generation = generation;
      Results = results ?? new List<ActualIconResult>();
    }
  }

  /// <summary>
  /// A null path or key becomes an empty string, so later comparisons need no null checks.
  /// </summary>
  internal class ActualIconResult
  {
    public string PathValue;
    public string Key;
    public ShellIconBitmaps Bitmaps;

    public ActualIconResult(string path, string key, ShellIconBitmaps bitmaps)
    {
      PathValue = path ?? "";
      Key = key ?? "";
      Bitmaps = bitmaps;
    }
  }

  /// <summary>
  /// Each missing size falls back to the next smaller one, and a missing small icon falls back to
  /// the application icon. With only a small bitmap given, all four fields point to that one
  /// Bitmap, so fields may share an instance.
  /// </summary>
  internal class ShellIconBitmaps
  {
    public Bitmap Small;
    public Bitmap Medium;
    public Bitmap Large;
    public Bitmap ExtraLarge;

    public ShellIconBitmaps(Bitmap small, Bitmap medium, Bitmap large, Bitmap extraLarge)
    {
      Small = small ?? SystemIcons.Application.ToBitmap();
      Medium = medium ?? Small;
      Large = large ?? Medium;
      ExtraLarge = extraLarge ?? Large;
    }
  }

  internal class FileItemData
  {
    public string PathValue;
    public string Name;
    public bool IsDirectory;
    public string Extension;
    public DateTime LastWriteTime;
    public long Size;

    /// <summary>
    /// A size of -1 is stored when no size is supplied.
    /// </summary>
    public FileItemData(string path, string name, bool isDirectory, string extension, DateTime lastWriteTime)
      : this(path, name, isDirectory, extension, lastWriteTime, -1)
    {
    }

    public FileItemData(string path, string name, bool isDirectory, string extension, DateTime lastWriteTime, long size)
    {
      PathValue = path ?? "";
      // An empty or null name falls back to the full path, so Name is never empty while the path
      // is not.
      Name = string.IsNullOrEmpty(name) ? PathValue : name;
      IsDirectory = isDirectory;
      Extension = extension ?? "";
      LastWriteTime = lastWriteTime;
      Size = size;
    }

    public override string ToString()
    {
      return PathValue;
    }

    /// <summary>
    /// Comparison for sorting: null entries go last, directories come before files, and ties are
    /// broken by name in the current culture ignoring case, so folder "b" sorts before file "A".
    /// </summary>
    public static int ByKindThenName(FileItemData left, FileItemData right)
    {
      if (left == null && right == null) return 0;
      if (left == null) return 1;
      if (right == null) return -1;
      if (left.IsDirectory != right.IsDirectory)
        return left.IsDirectory ? -1 : 1;
      return StringComparer.CurrentCultureIgnoreCase.Compare(left.Name, right.Name);
    }
  }

  internal class SortMenuTag
  {
    public int Column;
    public bool Ascending;

    public SortMenuTag(int column, bool ascending)
    {
      Column = column;
      Ascending = ascending;
    }
  }
}
