// Replacement for the StandaloneFileBrowser (SFB) open-file dialog, for a console: it prints the
// title and the folder it opens in, reads the chosen path as the next line of standard input (a
// path that is not rooted is taken from that folder, when it exists) and hands back its full path
// if the file exists and fits a filter; otherwise (or at end of input) an empty array, as a
// cancelled dialog does.
using System;
using System.IO;
using System.Linq;

namespace SFB
{
    public struct ExtensionFilter
    {
        public string[] Extensions;

        public ExtensionFilter(string filterName, params string[] filterExtensions)
        {
            Extensions = filterExtensions;
        }
    }

    public static class StandaloneFileBrowser
    {
        public static void OpenFilePanelAsync(string title, string directory, ExtensionFilter[] extensions, bool multiselect, Action<string[]> cb)
        {
            Console.WriteLine(string.IsNullOrEmpty(directory) ? title : title + " (" + directory + ")");
            string path = Console.In.ReadLine()?.Trim();
            if (!string.IsNullOrEmpty(path) && !Path.IsPathRooted(path) && Directory.Exists(directory))
                path = Path.Combine(directory, path);
            bool chosen = !string.IsNullOrEmpty(path) && File.Exists(path) && Fits(path, extensions);
            cb(chosen ? new[] { Path.GetFullPath(path) } : new string[0]);
        }

        static bool Fits(string path, ExtensionFilter[] filters)
        {
            if (filters == null || filters.Length == 0)
                return true;
            string ext = Path.GetExtension(path).TrimStart('.');
            return filters.Any(f => f.Extensions != null && f.Extensions.Any(e =>
                e == "*" || string.Equals(e.TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase)));
        }
    }
}
