/*
 * Joins path segments and converts their separators to Windows or Unix style. Every CombineWin and
 * CombineUnix overload sends its segments through the private PathCombine, which strips leading
 * slashes and backslashes from each segment after the first. It then passes the result to
 * PathWinStyle or PathUnixStyle for the final separators. PathAtRoot and
 * PathTrimStartDirectorySeparator are also usable on their own.
 */
using System;
using System.IO;

namespace Melnoro.Strings
{
    public static class ExtensionsPath
    {
        /// <summary>
        /// On Windows, "a" and "/b" give "a\b": PathCombine strips the slash from "/b", and
        /// PathWinStyle turns any remaining '/' into '\'.
        /// </summary>
        public static string CombineWin(this string path1, string path2)
        {
            return PathCombine(path1, path2).PathWinStyle();
        }

        public static string CombineWin(this string path1, string path2, string path3)
        {
            return PathCombine(path1, path2, path3).PathWinStyle();
        }

        public static string CombineWin(this string path1, string path2, string path3, string path4)
        {
            return PathCombine(path1, path2, path3, path4).PathWinStyle();
        }

        /// <summary>
        /// Only a forward slash counts as a root here, so "\x" becomes "/\x", and an empty string
        /// becomes "/".
        /// </summary>
        public static string PathAtRoot(this string path)
        {
            return path.StartsWith("/") ? path : "/" + path;
        }

        /// <summary>
        /// "a\b" and "c" give "a/b/c" on Windows; only backslashes are rewritten, so a leading '/'
        /// stays.
        /// </summary>
        public static string CombineUnix(this string path1, string path2)
        {
            return PathCombine(path1, path2).PathUnixStyle();
        }

        public static string CombineUnix(this string path1, string path2, string path3)
        {
            return PathCombine(path1, path2, path3).PathUnixStyle();
        }

        public static string CombineUnix(this string path1, string path2, string path3, string path4)
        {
            return PathCombine(path1, path2, path3, path4).PathUnixStyle();
        }

        public static string PathTrimStartDirectorySeparator(this string path)
        {
            // Removes any mix of leading separators, so "\/a/b" becomes "a/b"; inner and trailing
            // separators stay.
            return path.TrimStart(new char[] { '\\', '/' });
        }

        public static string PathUnixStyle(this string path)
        {
            return path.Replace('\\', '/');
        }

        public static string PathWinStyle(this string path)
        {
            // Leading separators are removed first, so "/dir/file" becomes "dir\file" and the
            // result is relative. Off Windows (under Mono) the local path keeps its root and takes the platform's
            // separator, otherwise "/tmp/cache" would become the relative "tmp\cache".
            if (Path.DirectorySeparatorChar != '\\')
                return path.Replace('\\', Path.DirectorySeparatorChar);
            return path.PathTrimStartDirectorySeparator().Replace('/', '\\');
        }

        private static string PathCombine(string path1, string path2)
        {
            // Path.Combine returns a rooted second argument alone, so "base" and "/x" would give
            // "/x"; trimming keeps "base" in the result. The first segment keeps its root.
            return Path.Combine(path1, path2.PathTrimStartDirectorySeparator());
        }

        private static string PathCombine(string path1, string path2, string path3)
        {
            return Path.Combine(path1, path2.PathTrimStartDirectorySeparator(), path3.PathTrimStartDirectorySeparator());
        }

        private static string PathCombine(string path1, string path2, string path3, string path4)
        {
            return Path.Combine(path1, path2.PathTrimStartDirectorySeparator(), path3.PathTrimStartDirectorySeparator(), path4.PathTrimStartDirectorySeparator());
        }
    }
}
