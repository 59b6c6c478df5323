using System;
using System.IO;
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
                Assert.Equal(new[] { "sub", "A.txt", "b.txt" }, Ui.Names(pane));
                Assert.Equal(new[] { "sub", "ファイル フォルダー", "", Directory.GetLastWriteTime(sub).ToString("yyyy/MM/dd HH:mm") },
                    new[] { Ui.List(pane).Items[0].SubItems[0].Text, Ui.List(pane).Items[0].SubItems[1].Text, Ui.List(pane).Items[0].SubItems[2].Text, Ui.List(pane).Items[0].SubItems[3].Text });
                Assert.Equal("1 KB", Ui.List(pane).Items[2].SubItems[2].Text);

                Ui.List(pane).Items[0].Selected = true;
                pane.OpenSelected();
                Ui.WaitFor(delegate { return pane.CurrentPath == sub; });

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
                Ui.Find<System.Windows.Forms.ToolStripTextBox>(pane, "アドレス").Text = missing;
                Ui.Click(pane, "移動");
                Ui.WaitFor(delegate { return pane.StatusText.Contains(missing); });
                Assert.Equal(root, pane.CurrentPath);
                Assert.Equal(root, Ui.Find<System.Windows.Forms.ToolStripTextBox>(pane, "アドレス").Text);
            }
        }

        [Fact]
        public void UpFromADriveRootShowsTheComputerView()
        {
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
    }
}
