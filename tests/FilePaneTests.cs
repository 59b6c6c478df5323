/*
 * xUnit tests for a single FilePane inside a started MainForm: browsing and history, a missing
 * address, going up from a drive root, tabs, view and icon settings, sorting, the folder tree and
 * the name filter. Toolbar items are reached by their Japanese captions through Ui.Click and
 * Ui.Find. Protected event handlers are invoked by reflection through Raise. Checks that depend on
 * a reload or on navigation poll with Ui.WaitFor instead of asserting at once.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MatrixExplorer.Tests
{
    public class FilePaneTests
    {
        [Fact]
        public void BrowseOpensFoldersAndKeepsHistory()
        {
            string root = Ui.NewFolder();
            string sub = Path.Combine(root, "sub");
            Directory.CreateDirectory(sub);
            File.WriteAllText(Path.Combine(root, "b.txt"), "bb");
            File.WriteAllText(Path.Combine(root, "A.txt"), "a");
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[0];
                Ui.Open(pane, root);
                // Folders come before files, and names compare without regard to case, so A.txt
                // precedes b.txt.
                Assert.Equal(new[] { "sub", "A.txt", "b.txt" }, Ui.Names(pane));
                Assert.Equal("ファイル フォルダー", Ui.List(pane).Items[0].SubItems[1].Text);
                Assert.Equal("TXT ファイル", Ui.List(pane).Items[2].SubItems[1].Text);
                // b.txt holds two bytes yet shows 1 KB, so a small non-zero size is not displayed
                // as 0 KB.
                Assert.Equal("1 KB", Ui.List(pane).Items[2].SubItems[2].Text);

                Ui.List(pane).Items[0].Selected = true;
                pane.OpenSelected();
                Ui.WaitFor(delegate { return pane.CurrentPath == sub; });

                // Back, Forward and Up are clicked in turn, and each waits for its navigation; Up
                // from sub returns to root.
                Ui.Click(pane, "戻る");
                Ui.WaitFor(delegate { return pane.CurrentPath == root; });
                Ui.Click(pane, "進む");
                Ui.WaitFor(delegate { return pane.CurrentPath == sub; });
                Ui.Click(pane, "上へ");
                Ui.WaitFor(delegate { return pane.CurrentPath == root; });
            }
        }

        [Fact]
        public void MissingFolderLeavesThePaneWhereItWas()
        {
            string root = Ui.NewFolder();
            string missing = Path.Combine(root, "missing");
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[0];
                Ui.Open(pane, root);
                // A path that does not exist must leave CurrentPath and the address box unchanged,
                // while the status text names that path.
                Ui.Find<ToolStripTextBox>(pane, "アドレス").Text = missing;
                Ui.Click(pane, "移動");
                Ui.WaitFor(delegate { return pane.StatusText.Contains(missing); });
                Assert.Equal(root, pane.CurrentPath);
                Assert.Equal(root, Ui.Find<ToolStripTextBox>(pane, "アドレス").Text);
            }
        }

        [Fact]
        public void UpFromADriveRootShowsTheComputerView()
        {
            // Going Up from the drive root of the temp folder must show the computer view, whose
            // CurrentPath is empty and whose list includes that drive.
            string drive = Path.GetPathRoot(Path.GetTempPath());
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[0];
                Ui.Open(pane, drive);
                Ui.Click(pane, "上へ");
                Ui.WaitFor(delegate { return pane.CurrentPath == ""; });
                Assert.Contains(drive, Ui.Names(pane));
            }
        }
    
        /// <summary>
        /// Invokes a protected On... handler by name; with NonPublic and Instance flags, GetMethod
        /// also finds protected methods inherited from the WinForms base class.
        /// </summary>
        static void Raise(Control control, string method, EventArgs e)
        {
            control.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
        }

        [Fact]
        public void TabsOpenSwitchCloseAndAreKept()
        {
            string first = Ui.NewFolder();
            string second = Ui.NewFolder();
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[0];
                TabControl tabs = Ui.Find<TabControl>(pane, null);
                Ui.Open(pane, first);
                Ui.Click(pane, "新しいタブ");
                // The new tab becomes selected at index 1, and opening a folder there changes only
                // that tab, so TabPaths lists both folders in tab order.
                Assert.Equal(1, tabs.SelectedIndex);
                Ui.Open(pane, second);
                Assert.Equal(new[] { first, second }, pane.GetSettings().TabPaths.ToArray());

                tabs.SelectedIndex = 0;
                Ui.WaitFor(delegate { return pane.CurrentPath == first; });
                Rectangle tab = tabs.GetTabRect(0);
                // A middle click inside the first tab's rectangle closes that tab, and the pane
                // switches to the remaining tab's folder.
                Raise(tabs, "OnMouseUp", new MouseEventArgs(MouseButtons.Middle, 1, tab.X + 2, tab.Y + 2, 0));
                Ui.WaitFor(delegate { return pane.CurrentPath == second; });
                Assert.Equal(1, tabs.TabCount);
                tab = tabs.GetTabRect(0);
                // Middle-clicking the only remaining tab must leave the tab count at 1.
                Raise(tabs, "OnMouseUp", new MouseEventArgs(MouseButtons.Middle, 1, tab.X + 2, tab.Y + 2, 0));
                Assert.Equal(1, tabs.TabCount);
            }
        }

        [Fact]
        public void ViewMenuAndIconSizeSetTheListAndActualIconsReplaceGenericOnes()
        {
            string root = Ui.NewFolder();
            File.WriteAllText(Path.Combine(root, "a.txt"), "a");
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[0];
                ListView list = Ui.List(pane);
                Ui.Open(pane, root);
                // Waits until the row's image key becomes the extension key .txt, because the row
                // may first show a different key.
                Ui.WaitFor(delegate { return list.Items[0].ImageKey == ".txt"; });

                ToolStripDropDownButton view = Ui.Find<ToolStripDropDownButton>(pane, "表示");
                // The first entry of the View menu selects LargeIcon and is stored as the pane's
                // ViewMode setting.
                view.DropDownItems[0].PerformClick();
                Assert.Equal(View.LargeIcon, list.View);
                Assert.Equal("大アイコン", pane.GetSettings().ViewMode);
                Ui.ClickMenu(form, "表示", "アイコンサイズ", "特大");
                // The extra-large menu choice makes large icons 96 by 96, and the .txt icon is
                // present in the resized list.
                Assert.Equal(new Size(96, 96), list.LargeImageList.ImageSize);
                Assert.True(list.LargeImageList.Images.ContainsKey(".txt"));

                // After the lightweight performance mode is chosen, another pane loads its rows
                // with the generic file key instead of per-extension keys.
                Ui.ClickMenu(form, "ツール", "パフォーマンス", "軽量");
                Ui.Open(form.Panes[1], root);
                Assert.Equal("file", Ui.List(form.Panes[1]).Items[0].ImageKey);
            }
        }

        [Fact]
        public void SortMenuAndColumnClicksOrderFilesWithFoldersFirst()
        {
            string root = Ui.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "z"));
            File.WriteAllText(Path.Combine(root, "big.txt"), new string('x', 5000));
            File.WriteAllText(Path.Combine(root, "small.txt"), "x");
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[0];
                Ui.Open(pane, root);
                ToolStripDropDownButton sort = Ui.Find<ToolStripDropDownButton>(pane, "並べ替え");
                sort.ShowDropDown();
                // The third sort entry orders the files by size, smallest first, while the folder
                // z stays ahead of them.
                sort.DropDownItems[2].PerformClick();
                Assert.Equal(new[] { "z", "small.txt", "big.txt" }, Ui.Names(pane));

                // Clicking the size column reverses the direction, which is saved as SortAscending
                // false and SortColumn 2, and folders still come first.
                Raise(Ui.List(pane), "OnColumnClick", new ColumnClickEventArgs(2));
                Assert.Equal(new[] { "z", "big.txt", "small.txt" }, Ui.Names(pane));
                Assert.False(pane.GetSettings().SortAscending);
                Assert.Equal(2, pane.GetSettings().SortColumn);
            }
        }

        [Fact]
        public void TreeShowsDrivesAndOpensTheChosenFolder()
        {
            string root = Ui.NewFolder();
            Directory.CreateDirectory(Path.Combine(root, "inner"));
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[0];
                TreeView tree = Ui.Find<TreeView>(pane, null);
                Ui.Click(pane, "フォルダーツリー");
                Assert.True(tree.Visible);
                TreeNode node = tree.Nodes[0];
                // The first tree node is tagged with the root of the test folder's drive; each
                // path segment below it is expanded and then found by its text.
                Assert.Equal(Path.GetPathRoot(root), node.Tag);
                // Substring removes the drive root, so /tmp/x with root / leaves tmp/x, which
                // splits into the segments tmp and x.
                foreach (string part in root.Substring(node.Tag.ToString().Length).Split(Path.DirectorySeparatorChar))
                {
                    node.Expand();
                    node = Find(node.Nodes, part);
                }
                node.Expand();
                // Selecting a tree node must navigate the pane to that folder.
                tree.SelectedNode = Find(node.Nodes, "inner");
                Ui.WaitFor(delegate { return pane.CurrentPath == Path.Combine(root, "inner"); });
            }
        }

        /// <summary>
        /// Returns the first child whose text matches exactly and throws ArgumentException carrying
        /// the text, so a missing segment fails with its name.
        /// </summary>
        static TreeNode Find(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode node in nodes)
            {
                if (node.Text == text)
                    return node;
            }
            throw new ArgumentException(text);
        }

        [Fact]
        public void FilterBoxReloadsWithMatchingNamesOnly()
        {
            string root = Ui.NewFolder();
            File.WriteAllText(Path.Combine(root, "Report.txt"), "");
            File.WriteAllText(Path.Combine(root, "notes.txt"), "");
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[0];
                Ui.Open(pane, root);
                ToolStripTextBox filter = Ui.Find<ToolStripTextBox>(pane, "フィルター (Enter でサブフォルダーも検索)");
                // rep matches Report.txt but not notes.txt, so the filter ignores case; clearing
                // the box brings back both rows.
                filter.Text = "rep";
                Ui.WaitFor(delegate { return Ui.Names(pane).Length == 1; });
                Assert.Equal("Report.txt", Ui.Names(pane)[0]);
                filter.Text = "";
                Ui.WaitFor(delegate { return Ui.Names(pane).Length == 2; });
            }
        }
    }
}
