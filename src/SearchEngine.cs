/*
 * Finds files and folders under one or more roots, either by a case-insensitive name fragment or
 * by last write time. Both searches pass a callback to Walk, which lists folders iteratively and
 * calls the callback once per entry. Search keeps matches in visit order, while FindRecentUpdated
 * gathers every match, sorts newest first and keeps at most MaxResults.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MatrixExplorer
{
    internal class SearchRequest
    {
        public string Root;
        public string Query;
        public SearchRequest(string root, string query) { Root = root; Query = query; }
    }

    internal class RecentUpdatedRequest
    {
        public string Root;
        public string[] Roots;
        public string[] Extensions;
        public bool IncludeFolders;
        public DateTime Since;
        public int MaxResults;
        public RecentUpdatedRequest(string root, DateTime since, int maxResults) : this(root, since, maxResults, null) { }
        public RecentUpdatedRequest(string root, DateTime since, int maxResults, string[] roots) : this(root, since, maxResults, roots, null, false) { }
        public RecentUpdatedRequest(string root, DateTime since, int maxResults, string[] roots, string[] extensions, bool includeFolders)
        {
            Root = root;
            Roots = roots;
            Extensions = extensions;
            IncludeFolders = includeFolders;
            Since = since;
            MaxResults = maxResults;
        }
    }

    internal class SearchResult
    {
        public string PathValue;
        public bool IsDirectory;
        public SearchResult(string path, bool isDirectory) { PathValue = path; IsDirectory = isDirectory; }
    }

    internal static class SearchEngine
    {
        public static List<SearchResult> Search(SearchRequest request)
        {
            List<SearchResult> results = new List<SearchResult>();
            // Only the entry's own name is tested, not its path, for files and folders alike. An
            // empty Query matches every entry, because IndexOf finds an empty string at position
            // 0.
            Walk(request.Root, delegate(FileSystemInfo entry)
            {
                if (entry.Name.IndexOf(request.Query, StringComparison.OrdinalIgnoreCase) >= 0)
                    results.Add(new SearchResult(entry.FullName, entry is DirectoryInfo));
            });
            return results;
        }

        public static List<SearchResult> FindRecentUpdated(RecentUpdatedRequest request)
        {
            HashSet<string> extensions = new HashSet<string>(AllDriveRecentSettingsForm.NormalizeExtensionValues(request.Extensions), StringComparer.OrdinalIgnoreCase);
            List<FileSystemInfo> found = new List<FileSystemInfo>();
            // When Roots is given, it replaces Root entirely. Roots are not merged, so an entry
            // under two overlapping roots is collected twice.
            foreach (string root in request.Roots ?? new string[] { request.Root })
            {
                Walk(root, delegate(FileSystemInfo entry)
                {
                    // Folders pass only when IncludeFolders is set, whatever the extensions. Files
                    // pass when the set is empty or contains their Extension, compared ignoring
                    // case.
                    bool wanted = entry is DirectoryInfo ? request.IncludeFolders : extensions.Count == 0 || extensions.Contains(entry.Extension);
                    if (wanted && entry.LastWriteTime >= request.Since)
                        found.Add(entry);
                });
            }
            // Comparing right to left sorts newest first. The whole list is sorted before
            // MaxResults cuts it, so the most recent entries are kept; a MaxResults of zero or
            // less yields an empty list.
            found.Sort(delegate(FileSystemInfo left, FileSystemInfo right) { return right.LastWriteTime.CompareTo(left.LastWriteTime); });
            List<SearchResult> results = new List<SearchResult>();
            for (int index = 0; index < found.Count && index < request.MaxResults; index++)
                results.Add(new SearchResult(found[index].FullName, found[index] is DirectoryInfo));
            return results;
        }

        /// <summary>
        /// Visits everything below root; folders that can't be read are skipped, and links and
        /// junctions are not followed, since they can lead back up the tree.
        /// </summary>
        static void Walk(string root, Action<FileSystemInfo> visit)
        {
            Stack<DirectoryInfo> pending = new Stack<DirectoryInfo>();
            pending.Push(new DirectoryInfo(root));
            // The stack makes the walk depth-first, with the last folder pushed listed next. The
            // root itself is never passed to visit. A root that cannot be listed yields nothing,
            // and other exception types still propagate.
            while (pending.Count > 0)
            {
                FileSystemInfo[] entries;
                try
                {
                    entries = pending.Pop().GetFileSystemInfos();
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    continue;
                }
                foreach (FileSystemInfo entry in entries)
                {
                    visit(entry);
                    DirectoryInfo folder = entry as DirectoryInfo;
                    // Reparse-point folders are still passed to visit; they are just not entered.
                    if (folder != null && (folder.Attributes & FileAttributes.ReparsePoint) == 0)
                        pending.Push(folder);
                }
            }
        }
    }
}
