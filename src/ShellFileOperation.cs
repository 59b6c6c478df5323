/*
 * Copies files and folders into a folder through the Windows shell's SHFileOperation and returns
 * its error code and whether the user aborted. CopyToFolder fills the natural struct layout. In a
 * 32-bit process it copies those fields into the one-byte-packed twin before the call and reads
 * the abort flag back from that twin. Both source and destination are passed as lists of strings
 * that end in an extra null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace MatrixExplorer
{
    /// <summary>
    /// ErrorCode holds the raw return value of SHFileOperation, where zero means success, and
    /// Cancelled carries fAnyOperationsAborted.
    /// </summary>
    class ShellFileOperationResult
    {
        public int ErrorCode;
        public bool Cancelled;

        public ShellFileOperationResult(int errorCode, bool cancelled)
        {
            ErrorCode = errorCode;
            Cancelled = cancelled;
        }
    }
    static class ShellFileOperation
    {
        private const uint FO_COPY = 0x0002;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT lpFileOp);

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern int SHFileOperation(ref SHFILEOPSTRUCT32 lpFileOp);

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct SHFILEOPSTRUCT
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        /// <summary>
        /// The same struct as a 32-bit process sees it: there shellapi.h packs it to one byte, so
        /// fAnyOperationsAborted follows fFlags with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 1)]
        private struct SHFILEOPSTRUCT32
        {
            public IntPtr hwnd;
            public uint wFunc;
            public string pFrom;
            public string pTo;
            public ushort fFlags;
            [MarshalAs(UnmanagedType.Bool)]
            public bool fAnyOperationsAborted;
            public IntPtr hNameMappings;
            public string lpszProgressTitle;
        }

        public static ShellFileOperationResult CopyToFolder(IntPtr owner, string[] sources, string destinationFolder)
        {
            SHFILEOPSTRUCT op = new SHFILEOPSTRUCT();
            op.hwnd = owner;
            op.wFunc = FO_COPY;
            op.pFrom = BuildMultiString(sources);
            // The shell reads pTo as a null-separated list that ends with an empty entry, so the
            // appended nulls supply that terminator even for a single folder.
            op.pTo = destinationFolder + "\0\0";
            // Zero flags leave the shell's own progress and confirmation dialogs in place, owned
            // by the owner window.
            op.fFlags = 0;

            int result;
            // An IntPtr size of 4 means a 32-bit process, where only the packed layout puts
            // fAnyOperationsAborted at the offset the shell writes to.
            if (IntPtr.Size == 4)
            {
                SHFILEOPSTRUCT32 op32 = new SHFILEOPSTRUCT32();
                op32.hwnd = op.hwnd;
                op32.wFunc = op.wFunc;
                op32.pFrom = op.pFrom;
                op32.pTo = op.pTo;
                op32.fFlags = op.fFlags;
                result = SHFileOperation(ref op32);
                op.fAnyOperationsAborted = op32.fAnyOperationsAborted;
            }
            else
                result = SHFileOperation(ref op);
            return new ShellFileOperationResult(result, op.fAnyOperationsAborted);
        }

        private static string BuildMultiString(IEnumerable<string> values)
        {
            // For example {"a","b"} becomes "a\0b\0\0", so the list ends in an empty entry; an
            // empty input yields only the terminators, which is an empty list.
            return string.Join("\0", values.ToArray()) + "\0\0";
        }
    }
}
