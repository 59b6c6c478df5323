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
                    Assert.Equal(new TableLayoutPanelCellPosition(index % 3, index / 3), grid.GetPositionFromControl(form.Panes[index]));
                }
                MenuStrip menu = Ui.Find<MenuStrip>(form, null);
                Assert.Equal("表示", menu.Items[0].Text);
                Assert.Equal("ツール", menu.Items[1].Text);

                Ui.Open(form.Panes[4], folder);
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
                Assert.Equal("", form.Panes[0].CurrentPath);
            }
        }

        [Fact]
        public void DamagedLayoutFileGivesTheDefaults()
        {
            string config = Ui.NewFolder();
            Directory.CreateDirectory(Path.Combine(config, "MatrixExplorer"));
            File.WriteAllText(Path.Combine(config, "MatrixExplorer", "layout.xml"), "<SavedLayout><Rows>x");
            using (MainForm form = Ui.Start(config))
            {
                Assert.Equal(6, form.Panes.Count);
                Assert.False(form.Settings.HasWindowBounds);
            }
        }
    }
}
