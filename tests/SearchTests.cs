/*
 * Tests the search features end to end: Enter in a pane's filter box, the Tools menu's
 * recent-update commands and their settings dialog, and SearchEngine's name and recent-update
 * searches called directly. Each test builds a fresh temporary tree, with write times set
 * backwards in days, and compares full result paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace MatrixExplorer.Tests
{
    public class SearchTests
    {
        /// <summary>
        /// Creates any missing parent folders and an empty file, then backdates its write time by
        /// daysOld days so recent-update searches can order and cut it off.
        /// </summary>
        static string Make(string root, string relative, int daysOld)
        {
            string path = Path.Combine(root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "");
            File.SetLastWriteTime(path, DateTime.Now.AddDays(-daysOld));
            return path;
        }

        static List<string> Paths(List<SearchResult> results)
        {
            return results.ConvertAll(delegate(SearchResult result) { return result.PathValue; });
        }

        [Fact]
        public void EnterInTheFilterBoxSearchesSubfoldersAndShowsFullPaths()
        {
            string root = Ui.NewFolder();
            string deep = Make(root, Path.Combine("one", "two", "MyReport.txt"), 0);
            Directory.CreateDirectory(Path.Combine(root, "reports"));
            Make(root, "other.txt", 0);
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[0];
                Ui.Open(pane, root);
                ToolStripTextBox box = Ui.Find<ToolStripTextBox>(pane, "フィルター (Enter でサブフォルダーも検索)");
                box.Text = "report";
                // Typing alone filters only the current folder: of one, reports and other.txt,
                // only the reports folder matches.
                Ui.WaitFor(delegate { return pane.StatusText == "1 個の項目"; });
                // OnKeyDown is protected, so it is called through reflection to deliver Enter to
                // the hosted text box, as a key press would.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(box.Control, new object[] { new KeyEventArgs(Keys.Enter) });
                // Now the search reaches subfolders, adding one/two/MyReport.txt, and the list
                // shows full paths while the pane stays on root.
                Ui.WaitFor(delegate { return pane.StatusText == "2 件"; });
                Assert.Equal(new[] { Path.Combine(root, "reports"), deep }, Ui.Names(pane));
                Assert.Equal(root, pane.CurrentPath);
            }
        }

        [Fact]
        public void ToolsMenuFindsRecentlyUpdatedFilesAndStoresTheDialogsSettings()
        {
            string root = Ui.NewFolder();
            string fresh = Make(root, Path.Combine("sub", "fresh.log"), 1);
            Make(root, "old.log", 30);
            using (MainForm form = Ui.Start(Ui.NewFolder()))
            {
                FilePane pane = form.Panes[0];
                Ui.Open(pane, root);
                Ui.ClickMenu(form, "ツール", "このフォルダーの最近更新");
                // The 30-day-old file is not listed, and neither is the sub folder, since folders
                // are not requested here.
                Ui.WaitFor(delegate { return pane.StatusText == "1 件"; });
                Assert.Equal(new[] { fresh }, Ui.Names(pane));

                form.Settings.AllDriveRecentRoots.Add(Path.Combine(root, "sub"));
                form.Settings.AllDriveRecentIncludeFolders = true;
                Directory.CreateDirectory(Path.Combine(root, "sub", "new"));
                Ui.ClickMenu(form, "ツール", "全ドライブの最近更新");
                // The two results are fresh.log and the new sub/new folder, which is listed
                // because AllDriveRecentIncludeFolders is on.
                Ui.WaitFor(delegate { return pane.StatusText == "2 件"; });

                form.Settings.AllDriveRecentRoots.Clear();
                // ClickMenu does not return until the dialog closes, and the assertions below
                // depend on that. So this Windows Forms timer fills in and accepts the dialog from
                // inside its message loop, stopping itself first so it fires once.
                Timer timer = new Timer();
                timer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        if (!(open is AllDriveRecentSettingsForm))
                            continue;
                        timer.Stop();
                        Ui.Find<NumericUpDown>(open, null).Value = 3;
                        Ui.Find<TextBox>(open, null).Text = "LOG";
                        ((Button)open.AcceptButton).PerformClick();
                        return;
                    }
                };
                timer.Start();
                Ui.ClickMenu(form, "ツール", "全ドライブ最近更新設定...");
                Assert.Equal(3, form.Settings.AllDriveRecentDays);
                // The typed LOG is stored lower-cased with a leading dot.
                Assert.Equal(new[] { ".log" }, form.Settings.AllDriveRecentExtensions.ToArray());
            }
        }

        [Fact]
        public void NameSearchIgnoresCaseAndFindsFilesAndFolders()
        {
            string root = Ui.NewFolder();
            string file = Make(root, Path.Combine("a", "xABCx.txt"), 0);
            Make(root, "other.txt", 0);
            Directory.CreateDirectory(Path.Combine(root, "abc"));
            List<SearchResult> results = SearchEngine.Search(new SearchRequest(root, "abc"));
            // Ordinal order puts root/a/xABCx.txt first, because the separator sorts before 'b' in
            // abc.
            results.Sort(delegate(SearchResult left, SearchResult right) { return string.CompareOrdinal(left.PathValue, right.PathValue); });
            Assert.Equal(new[] { Path.Combine(root, "a", "xABCx.txt"), Path.Combine(root, "abc") }, Paths(results).ToArray());
            Assert.False(results[0].IsDirectory);
            Assert.True(results[1].IsDirectory);
        }

        [Fact]
        public void RecentSearchKeepsSinceExtensionsFoldersCapAndNewestFirst()
        {
            string root = Ui.NewFolder();
            string newest = Make(root, "newest.txt", 0);
            string middle = Make(root, Path.Combine("sub", "middle.TXT"), 2);
            string oldest = Make(root, "oldest.txt", 4);
            Make(root, "skipped.md", 1);
            Make(root, "tooOld.txt", 20);
            // Set after middle.TXT is written, because writing that file would otherwise refresh
            // the folder's time.
            Directory.SetLastWriteTime(Path.Combine(root, "sub"), DateTime.Now.AddDays(-1));
            DateTime since = DateTime.Now.AddDays(-10);

            // Inside ten days, newest(0), sub(1), middle(2) and oldest(4) remain. The extension
            // filter TXT matches both .txt and .TXT and drops skipped.md. Newest first, the cap of
            // 3 then drops oldest.
            Assert.Equal(new[] { newest, Path.Combine(root, "sub"), middle }, Paths(SearchEngine.FindRecentUpdated(new RecentUpdatedRequest(root, since, 3, null, new[] { "TXT" }, true))).ToArray());
            Assert.Equal(new[] { newest, middle, oldest }, Paths(SearchEngine.FindRecentUpdated(new RecentUpdatedRequest(root, since, 10, null, new[] { "txt" }, false))).ToArray());
            // Four counts the four files within ten days, skipped.md included, so this form has no
            // extension filter and adds no folders.
            Assert.Equal(4, SearchEngine.FindRecentUpdated(new RecentUpdatedRequest(root, since, 10)).Count);
            // The main root does not exist, so middle can come only from the extra root list.
            Assert.Equal(new[] { middle }, Paths(SearchEngine.FindRecentUpdated(new RecentUpdatedRequest("/nowhere", since, 10, new[] { Path.Combine(root, "sub") }))).ToArray());
        }
    }
}
