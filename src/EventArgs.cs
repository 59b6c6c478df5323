/*
 * Event argument carriers that each hold one string, a path or some text, set once at
 * construction.
 */
using System;

namespace MatrixExplorer
{
    public class PathEventArgs : EventArgs
    {
        public string PathValue { get; private set; }

        public PathEventArgs(string path)
        {
            PathValue = path;
        }
    }

    public class TextEventArgs : EventArgs
    {
        public string Text { get; private set; }

        public TextEventArgs(string text)
        {
            Text = text;
        }
    }
}
