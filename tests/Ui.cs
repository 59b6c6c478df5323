using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MatrixExplorer.Tests
{
    /// <summary>
    /// Starts the window as Program does, with its settings in a folder of the test's own, and
    /// pumps its messages while background work comes back.
    /// </summary>
    internal static class Ui
    {
        public static string NewFolder()
        {
            string path = Path.Combine(Path.GetTempPath(), "mx-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static MainForm Start(string configHome)
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            MainForm form = new MainForm();
            form.Show();
            WaitFor(delegate { return form.Panes.TrueForAll(delegate(FilePane pane) { return pane.StatusText.Length > 0; }); });
            return form;
        }

        public static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 15000, "timed out");
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }

        /// <summary>Opens a folder as the address box's Enter does, and waits for its listing.</summary>
        public static void Open(FilePane pane, string path)
        {
            Find<ToolStripTextBox>(pane, "アドレス").Text = path;
            Click(pane, "移動");
            WaitFor(delegate { return pane.CurrentPath == path && pane.StatusText.EndsWith("個の項目"); });
        }

        public static void Click(Control root, string text)
        {
            Find<ToolStripItem>(root, text).PerformClick();
        }

        /// <summary>Clicks a menu strip item by its path of texts, such as 表示, テーマ, ノワール.</summary>
        public static void ClickMenu(Form form, params string[] path)
        {
            ToolStripItemCollection items = Find<MenuStrip>(form, null).Items;
            ToolStripMenuItem item = null;
            foreach (string text in path)
            {
                item = (ToolStripMenuItem)items[IndexOf(items, text)];
                items = item.DropDownItems;
            }
            item.PerformClick();
        }

        static int IndexOf(ToolStripItemCollection items, string text)
        {
            for (int index = 0; index < items.Count; index++)
            {
                if (items[index].Text == text)
                    return index;
            }
            throw new ArgumentException(text);
        }

        public static string[] Names(FilePane pane)
        {
            ListView list = List(pane);
            string[] names = new string[list.Items.Count];
            for (int index = 0; index < names.Length; index++)
                names[index] = list.Items[index].Text;
            return names;
        }

        public static PaneNumberListView List(FilePane pane)
        {
            return Find<PaneNumberListView>(pane, null);
        }

        /// <summary>
        /// The first control of type T below root, or the first tool strip item whose text or tool
        /// tip is text.
        /// </summary>
        public static T Find<T>(Control root, string text) where T : class
        {
            if (root is T)
                return root as T;
            ToolStrip strip = root as ToolStrip;
            if (strip != null)
            {
                foreach (ToolStripItem item in strip.Items)
                {
                    if (item is T && (item.Text == text || item.ToolTipText == text))
                        return item as T;
                }
            }
            foreach (Control child in root.Controls)
            {
                T found = Find<T>(child, text);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
