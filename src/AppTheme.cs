/*
 * A named set of six colours for the window, plus the stock list of such sets. The pane code reads
 * each colour by its role. Background fills the pane, Surface and Ink colour the list, tree and
 * text boxes, and Line and Accent build the tool strip renderer. The media viewer gets every role
 * except Background.
 */
using System.Collections.Generic;
using System.Drawing;

namespace MatrixExplorer
{
    class AppTheme
    {
        /// <summary>
        /// Shown to the user as given, including the names written in Japanese; nothing here checks
        /// that names are unique.
        /// </summary>
        public string Name;
        public Color Background;
        public Color Surface;
        public Color Line;
        public Color Ink;
        public Color Muted;
        public Color Accent;

        /// <summary>
        /// Stores each argument as given. No colour is derived from another, so the contrast
        /// between Ink and Surface is up to the caller.
        /// </summary>
        public AppTheme(string name, Color background, Color surface, Color line, Color ink, Color muted, Color accent)
        {
            Name = name;
            Background = background;
            Surface = surface;
            Line = line;
            Ink = ink;
            Muted = muted;
            Accent = accent;
        }

        /// <summary>
        /// Builds a new list of eleven themes on each call, so a caller may edit or reorder its
        /// copy without affecting later calls. Each entry passes its colours in constructor order:
        /// background, surface, line, ink, muted, accent.
        /// </summary>
        public static List<AppTheme> CreateDefaults()
        {
            return new List<AppTheme>
            {
                new AppTheme("Windows", Color.FromArgb(232, 238, 247), Color.FromArgb(255, 255, 255), Color.FromArgb(145, 162, 186), Color.FromArgb(24, 35, 52), Color.FromArgb(84, 99, 120), Color.FromArgb(0, 105, 230)),
                new AppTheme("クラシック", Color.FromArgb(210, 210, 210), Color.FromArgb(236, 236, 236), Color.FromArgb(116, 116, 116), Color.FromArgb(18, 18, 18), Color.FromArgb(70, 70, 70), Color.FromArgb(0, 92, 180)),
                new AppTheme("スノー", Color.FromArgb(221, 235, 246), Color.FromArgb(250, 254, 255), Color.FromArgb(128, 170, 200), Color.FromArgb(16, 43, 66), Color.FromArgb(72, 104, 128), Color.FromArgb(0, 132, 190)),
                new AppTheme("グラファイト", Color.FromArgb(30, 33, 38), Color.FromArgb(48, 53, 61), Color.FromArgb(94, 103, 116), Color.FromArgb(238, 241, 245), Color.FromArgb(175, 184, 196), Color.FromArgb(122, 150, 190)),
                new AppTheme("ノワール", Color.FromArgb(15, 15, 15), Color.FromArgb(22, 22, 22), Color.FromArgb(54, 54, 54), Color.FromArgb(238, 238, 238), Color.FromArgb(158, 158, 158), Color.FromArgb(85, 170, 255)),
                new AppTheme("ミッドナイト", Color.FromArgb(10, 16, 28), Color.FromArgb(20, 29, 46), Color.FromArgb(55, 78, 114), Color.FromArgb(238, 246, 255), Color.FromArgb(164, 183, 207), Color.FromArgb(59, 145, 255)),
                new AppTheme("フォレスト", Color.FromArgb(19, 43, 31), Color.FromArgb(31, 68, 49), Color.FromArgb(75, 122, 91), Color.FromArgb(238, 250, 240), Color.FromArgb(176, 211, 184), Color.FromArgb(61, 190, 116)),
                new AppTheme("オーシャン", Color.FromArgb(7, 48, 75), Color.FromArgb(14, 83, 118), Color.FromArgb(63, 145, 175), Color.FromArgb(235, 250, 255), Color.FromArgb(165, 218, 234), Color.FromArgb(34, 190, 222)),
                new AppTheme("ワイン", Color.FromArgb(62, 17, 36), Color.FromArgb(94, 30, 57), Color.FromArgb(152, 73, 103), Color.FromArgb(255, 241, 247), Color.FromArgb(226, 174, 196), Color.FromArgb(235, 92, 150)),
                new AppTheme("アンバー", Color.FromArgb(72, 44, 13), Color.FromArgb(112, 71, 22), Color.FromArgb(178, 126, 49), Color.FromArgb(255, 247, 230), Color.FromArgb(238, 202, 142), Color.FromArgb(255, 171, 45)),
                new AppTheme("ラベンダー", Color.FromArgb(43, 32, 71), Color.FromArgb(69, 51, 110), Color.FromArgb(128, 104, 176), Color.FromArgb(250, 244, 255), Color.FromArgb(207, 190, 231), Color.FromArgb(171, 113, 255))
            };
        }
    }
}
