/*
 * xUnit tests for the main window. They cover the default grid of six numbered panes, the title
 * and status bar following the active pane, saving and restoring layout and theme through the
 * config folder, and recovery from a damaged layout file. They also cover rebuilding the grid from
 * the layout menu and swapping pane states with a neighbour. Restore tests close one form and
 * start another on the same config folder.
 */
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace MatrixExplorer.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void StartShowsNumberedPanesAndTheActivePaneInTitleAndStatus()
        {
            string folder = Ui.NewFolder();
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                Assert.Equal(6, form.Panes.Count);
                TableLayoutPanel grid = Ui.Find<TableLayoutPanel>(form, null);
                for (int index = 0; index < 6; index++)
                {
                    Assert.Equal(index + 1, Ui.List(form.Panes[index]).PaneNumber);
                    // Panes fill a three-column grid row by row, so index 4 sits at column 1, row
                    // 1.
                    Assert.Equal(new TableLayoutPanelCellPosition(index % 3, index / 3), grid.GetPositionFromControl(form.Panes[index]));
                }
                MenuStrip menu = Ui.Find<MenuStrip>(form, null);
                Assert.Equal("表示", menu.Items[0].Text);
                Assert.Equal("ツール", menu.Items[1].Text);

                Ui.Open(form.Panes[4], folder);
                // Opening a folder in an inactive pane leaves the title plain; activating that
                // pane adds its path to the title and its one-item count to the status bar.
                Assert.Equal("MatrixExplorer", form.Text);
                form.SetActivePane(form.Panes[4]);
                Assert.Equal("MatrixExplorer - " + folder, form.Text);
                Assert.Equal("1 個の項目", Ui.Find<StatusStrip>(form, null).Items[0].Text);
            }
        }

        [Fact]
        public void ClosingSavesTheLayoutAndTheNextStartRestoresIt()
        {
            string config = Ui.NewFolder();
            string folder = Ui.NewFolder();
            using (MainForm form = Ui.Start(config))
            {
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = new Rectangle(40, 50, 900, 600);
                Ui.Open(form.Panes[2], folder);
                form.Close();
            }
            using (MainForm form = Ui.Start(config))
            {
                Assert.Equal(new Rectangle(40, 50, 900, 600), form.Settings.WindowBounds);
                Assert.Equal(folder, form.Panes[2].CurrentPath);
                // A pane that never opened a folder is restored with an empty path, which is the
                // computer view.
                Assert.Equal("", form.Panes[0].CurrentPath);
            }
        }

        [Fact]
        public void DamagedLayoutFileGivesTheDefaults()
        {
            string config = Ui.NewFolder();
            Directory.CreateDirectory(Path.Combine(config, "MatrixExplorer"));
            // A truncated XML layout must not stop startup; the form falls back to six panes and
            // no saved window bounds.
            File.WriteAllText(Path.Combine(config, "MatrixExplorer", "layout.xml"), "<SavedLayout><Rows>x");
            using (MainForm form = Ui.Start(config))
            {
                Assert.Equal(6, form.Panes.Count);
                Assert.False(form.Settings.HasWindowBounds);
            }
        }
    
        [Fact]
        public void ThemeMenuRecoloursTheWindowAndIsRestored()
        {
            string config = Ui.NewFolder();
            // The test reads the fifth default theme, so it depends on neither that theme's name
            // nor its colours.
            AppTheme noir = AppTheme.CreateDefaults()[4];
            using (MainForm form = Ui.Start(config))
            {
                Ui.ClickMenu(form, "表示", "テーマ", noir.Name);
                Assert.Equal(noir.Background, form.BackColor);
                Assert.Equal(noir.Surface, Ui.List(form.Panes[5]).BackColor);
                Assert.Equal(noir.Ink, Ui.List(form.Panes[5]).ForeColor);
                // Themed toolbars must draw with CleanToolStripRenderer.
                Assert.IsType<CleanToolStripRenderer>(Ui.Find<ToolStrip>(form.Panes[5], null).Renderer);
                form.Close();
            }
            using (MainForm form = Ui.Start(config))
                Assert.Equal(noir.Background, form.BackColor);

            // Replacing the saved theme name with an unknown name makes the next start fall back
            // to the first default theme.
            File.WriteAllText(MainForm.SettingsPath, File.ReadAllText(MainForm.SettingsPath).Replace(noir.Name, "no such theme"));
            using (MainForm form = Ui.Start(config))
                Assert.Equal(AppTheme.CreateDefaults()[0].Background, form.BackColor);
        }

        [Fact]
        public void LayoutMenuRebuildsTheGridKeepingPaneStatesInOrder()
        {
            string config = Ui.NewFolder();
            string folder = Ui.NewFolder();
            using (MainForm form = Ui.Start(config))
            {
                Ui.Open(form.Panes[1], folder);
                Ui.ClickMenu(form, "表示", "レイアウト", "行数", "1");
                // With one row and four columns there are four panes, the second pane keeps its
                // folder, and numbering follows the new order.
                Ui.ClickMenu(form, "表示", "レイアウト", "列数", "4");
                Assert.Equal(4, form.Panes.Count);
                Assert.Equal(4, Ui.Find<TableLayoutPanel>(form, null).ColumnCount);
                Ui.WaitFor(delegate { return form.Panes[1].CurrentPath == folder; });
                Assert.Equal(4, Ui.List(form.Panes[3]).PaneNumber);
                form.Close();
            }
            using (MainForm form = Ui.Start(config))
            {
                Assert.Equal(4, form.Panes.Count);
                Assert.Equal(folder, form.Panes[1].CurrentPath);
            }
        }

        [Fact]
        public void SwapButtonsTradePaneStatesWithTheNeighbour()
        {
            string left = Ui.NewFolder();
            string right = Ui.NewFolder();
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                Ui.Open(form.Panes[0], left);
                Ui.Open(form.Panes[1], right);
                // Pane 0 sits at the top left, so the Left and Up swaps are disabled while Down is
                // enabled.
                Assert.False(Ui.Find<ToolStripItem>(form.Panes[0], "左のペインと入れ替え").Enabled);
                Assert.False(Ui.Find<ToolStripItem>(form.Panes[0], "上のペインと入れ替え").Enabled);
                Assert.True(Ui.Find<ToolStripItem>(form.Panes[0], "下のペインと入れ替え").Enabled);

                // Swapping right exchanges the folders, but each pane number stays with its grid
                // position.
                Ui.Click(form.Panes[0], "右のペインと入れ替え");
                Ui.WaitFor(delegate { return form.Panes[0].CurrentPath == right && form.Panes[1].CurrentPath == left; });
                Assert.Equal(1, Ui.List(form.Panes[0]).PaneNumber);

                // Down from index 1 in a three-column grid reaches index 4, and the unopened
                // pane's empty path moves up to index 1.
                Ui.Click(form.Panes[1], "下のペインと入れ替え");
                Ui.WaitFor(delegate { return form.Panes[4].CurrentPath == left && form.Panes[1].CurrentPath == ""; });
            }
        }
    }
}
