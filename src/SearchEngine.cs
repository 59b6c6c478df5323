using System;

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
        /// <summary>
        /// Roots is null when the shorter constructors are used. Root is always set separately.
        /// </summary>
        public string[] Roots;
        public string[] Extensions;
        public bool IncludeFolders;
        public DateTime Since;
        public int MaxResults;
        /// <summary>
        /// The shorter overloads pass null roots, null extensions and IncludeFolders false.
        /// </summary>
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

    /// <summary>
    /// IsDirectory is set by the caller and can differ from what is currently on disk.
    /// </summary>
    internal class SearchResult
    {
        public string PathValue;
        public bool IsDirectory;
        public SearchResult(string path, bool isDirectory) { PathValue = path; IsDirectory = isDirectory; }
    }
}
