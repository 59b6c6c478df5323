/*
 * xUnit tests that drive a MainForm through the Ui helpers to check opening media, copying paths
 * into a pane, deleting a selection and the favourites menu. Each test creates its files under
 * fresh folders from Ui.NewFolder and disposes the form when it finishes. Checks that depend on a
 * reload or an outside process poll with Ui.WaitFor. The favourites test closes one form and
 * starts another on the same config folder to check that favourites persist.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MatrixExplorer.Tests
{
    public class FileOperationTests
    {
        /// <summary>
        /// Selects exactly the rows whose text equals name and clears every other row, so an
        /// earlier selection cannot leak into OpenSelected.
        /// </summary>
        static void Select(FilePane pane, string name)
        {
            foreach (ListViewItem row in Ui.List(pane).Items)
                row.Selected = row.Text == name;
        }

        [Fact]
        public void ImagesOpenInTheViewerAndVideosInTheChosenPlayer()
        {
            string root = Ui.NewFolder();
            using (Bitmap bitmap = new Bitmap(8, 8))
                bitmap.Save(Path.Combine(root, "photo.png"));
            File.WriteAllText(Path.Combine(root, "clip.mp4"), "");
            string player = Path.Combine(root, "player.sh");
            // The script writes its first argument to a file next to itself, which shows the test
            // which path the pane launched; chmod makes it executable.
            File.WriteAllText(player, "#!/bin/sh\necho \"$1\" > \"$0.out\"\n");
            System.Diagnostics.Process.Start("chmod", "+x " + player).WaitForExit();
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[0];
                Ui.Open(pane, root);
                Select(pane, "photo.png");
                pane.OpenSelected();
                // Opening an image shows an embedded viewer inside the pane, coloured with the
                // theme's Surface colour.
                MediaViewerControl viewer = Ui.Find<MediaViewerControl>(pane, null);
                Assert.True(viewer.Visible);
                Assert.Equal(form.Theme.Surface, viewer.BackColor);
                Ui.WaitFor(delegate { return Ui.Find<PictureBox>(viewer, null) != null; });
                // Clicking the viewer's button must dispose the viewer and remove it from the
                // pane.
                Ui.Find<Button>(viewer, null).PerformClick();
                Assert.True(viewer.IsDisposed);
                Assert.Null(Ui.Find<MediaViewerControl>(pane, null));

                // With the custom player mode, opening a video runs that executable with the full
                // file path as its argument, and echo adds the trailing newline checked below.
                form.Settings.MediaPlayerMode = "Custom";
                form.Settings.CustomMediaPlayerPath = player;
                Select(pane, "clip.mp4");
                pane.OpenSelected();
                // The first wait is for the file to appear and the second is for its full content,
                // because the script may still be writing.
                Ui.WaitFor(delegate { return File.Exists(player + ".out"); });
                Ui.WaitFor(delegate { return File.ReadAllText(player + ".out") == Path.Combine(root, "clip.mp4") + "\n"; });
            }
        }

        [Fact]
        public void DroppedItemsAreCopiedIntoThePanesFolder()
        {
            string source = Ui.NewFolder();
            string target = Ui.NewFolder();
            File.WriteAllText(Path.Combine(source, "a.txt"), "text");
            Directory.CreateDirectory(Path.Combine(source, "dir", "deeper"));
            File.WriteAllText(Path.Combine(source, "dir", "deeper", "b.txt"), "bb");
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[1];
                Ui.Open(pane, target);
                // One call copies a file and a nested folder; the two-item status text shows that
                // the pane reloaded, and the deep file shows that folders are copied with their
                // contents.
                pane.CopyHere(new[] { Path.Combine(source, "a.txt"), Path.Combine(source, "dir") });
                Ui.WaitFor(delegate { return pane.StatusText == "2 個の項目"; });
                Assert.Equal("text", File.ReadAllText(Path.Combine(target, "a.txt")));
                Assert.Equal("bb", File.ReadAllText(Path.Combine(target, "dir", "deeper", "b.txt")));
            }
        }

        [Fact]
        public void DeleteRemovesTheSelectedFilesAndFolders()
        {
            string root = Ui.NewFolder();
            File.WriteAllText(Path.Combine(root, "gone.txt"), "");
            File.WriteAllText(Path.Combine(root, "kept.txt"), "");
            Directory.CreateDirectory(Path.Combine(root, "folder", "inner"));
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[0];
                Ui.Open(pane, root);
                foreach (ListViewItem row in Ui.List(pane).Items)
                    row.Selected = row.Text != "kept.txt";
                pane.DeleteSelected();
                Ui.WaitFor(delegate { return pane.StatusText == "1 個の項目"; });
                Assert.Equal(new[] { "kept.txt" }, Ui.Names(pane));
                Assert.False(Directory.Exists(Path.Combine(root, "folder")));
            }
        }

        [Fact]
        public void FavouritesAreAddedOnceOpenedRemovedAndKept()
        {
            string config = Ui.NewFolder();
            string favourite = Ui.NewFolder();
            // OnMouseUp is protected, so the test calls it through reflection to simulate clicks
            // on a favourite entry.
            MethodInfo mouseUp = typeof(FavoritePathMenuItem).GetMethod("OnMouseUp", BindingFlags.NonPublic | BindingFlags.Instance);
            using (MainForm form = Ui.Start(config))
            {
                Ui.Open(form.Panes[0], favourite);
                Ui.Click(form.Panes[0], "お気に入りに追加");
                // Adding the same folder twice must still leave a single entry.
                Ui.Click(form.Panes[0], "お気に入りに追加");
                Assert.Equal(new[] { favourite }, form.Settings.Favorites.ToArray());

                // The favourites button on a different pane lists the same entry, so favourites
                // are shared across panes.
                ToolStripDropDownButton star = Ui.Find<ToolStripDropDownButton>(form.Panes[3], "お気に入り");
                star.ShowDropDown();
                FavoritePathMenuItem item = (FavoritePathMenuItem)star.DropDownItems[0];
                mouseUp.Invoke(item, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 1, 1, 0) });
                Ui.WaitFor(delegate { return form.Panes[3].CurrentPath == favourite; });
                form.Close();
            }
            using (MainForm form = Ui.Start(config))
            {
                Assert.Equal(new[] { favourite }, form.Settings.Favorites.ToArray());
                ToolStripDropDownButton star = Ui.Find<ToolStripDropDownButton>(form.Panes[0], "お気に入り");
                star.ShowDropDown();
                FavoritePathMenuItem item = (FavoritePathMenuItem)star.DropDownItems[0];
                // Pumps messages until the item has been laid out, because its width is needed to
                // place the next click.
                Ui.WaitFor(delegate { item.Invalidate(); Application.DoEvents(); return item.Width > 0; });
                item.GetCurrentParent().Refresh();
                // A left click near the right edge at mid-height must remove the favourite, unlike
                // the earlier click near the left edge, which navigated.
                mouseUp.Invoke(item, new object[] { new MouseEventArgs(MouseButtons.Left, 1, item.Width - 17, item.Height / 2, 0) });
                Assert.Empty(form.Settings.Favorites);
            }
        }
    }
}
