/*
 * Maps a caller-supplied relative path to a full path inside a root directory, and classifies file
 * names by extension. TryCombine normalizes separators, rejects colons and rooted forms, resolves
 * the path and accepts it only if it still starts with the root; Combine throws instead of
 * returning false. IsBlockedServerFile checks the final extension against a deny list, and
 * SafeExtension returns a short, lowercased alphanumeric extension or an empty string.
 */
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Dashboard.Backend.BLL.Helpers;

public static class SafePathHelper
{
    /// <summary>
    /// Matched case-insensitively; Path.GetExtension returns the whole name for ".htaccess", so
    /// that entry matches too.
    /// </summary>
    private static readonly HashSet<string> BlockedServerExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".asp",
        ".aspx",
        ".asa",
        ".asax",
        ".ascx",
        ".ashx",
        ".asmx",
        ".axd",
        ".cer",
        ".cdx",
        ".htr",
        ".cshtml",
        ".vbhtml",
        ".razor",
        ".svc",
        ".soap",
        ".rem",
        ".xamlx",
        ".master",
        ".config",
        ".dll",
        ".exe",
        ".com",
        ".bat",
        ".cmd",
        ".msi",
        ".scr",
        ".ps1",
        ".psm1",
        ".vbs",
        ".vbe",
        ".wsf",
        ".wsh",
        ".php",
        ".phtml",
        ".jsp",
        ".jspx",
        ".cgi",
        ".pl",
        ".py",
        ".sh",
        ".shtml",
        ".shtm",
        ".stm",
        ".htaccess",
    };

    public static string Combine(string root, string relativePath)
    {
        if (!TryCombine(root, relativePath, out var fullPath))
        {
            throw new InvalidOperationException("Geçersiz dosya yolu: " + relativePath);
        }

        return fullPath!;
    }

    public static bool TryCombine(string? root, string? relativePath, out string? fullPath)
    {
        fullPath = null;
        if (string.IsNullOrWhiteSpace(root) || string.IsNullOrWhiteSpace(relativePath))
        {
            return false;
        }

        try
        {
            var rootFull = Path.GetFullPath(root);
            // The trailing separator stops the prefix test below from accepting a sibling such as
            // "/srv/root2" for root "/srv/root".
            var rootWithSeparator = Path.EndsInDirectorySeparator(rootFull)
                ? rootFull
                : rootFull + Path.DirectorySeparatorChar;
            var cleanRelative = relativePath.Trim()
                .Replace('/', Path.DirectorySeparatorChar)
                .Replace('\\', Path.DirectorySeparatorChar)
                .TrimStart(Path.DirectorySeparatorChar);

            // Colons cover drive-relative forms like "C:x" and alternate data streams like
            // "a.txt:s".
            if (cleanRelative.Length == 0 || cleanRelative.Contains(':') || Path.IsPathRooted(cleanRelative))
            {
                return false;
            }

            // GetFullPath collapses "..": with root "/srv/root/", "../etc/x" resolves to
            // "/srv/etc/x" and fails the prefix test.
            var combined = Path.GetFullPath(Path.Join(rootWithSeparator, cleanRelative));
            if (!combined.StartsWith(rootWithSeparator, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            fullPath = combined;
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }
    }

    public static bool IsBlockedServerFile(string? path)
    {
        // Trailing dots and spaces are trimmed so "run.aspx." still yields ".aspx".
        var name = Path.GetFileName(path ?? string.Empty).TrimEnd('.', ' ');
        if (name.Length == 0)
        {
            return false;
        }

        var extension = Path.GetExtension(name);
        return BlockedServerExtensions.Contains(extension);
    }

    public static string SafeExtension(string? fileName)
    {
        var extension = Path.GetExtension(fileName ?? string.Empty);
        // The length limit allows the dot plus ten characters; "a.p-s" is rejected for its hyphen.
        if (string.IsNullOrEmpty(extension) || extension.Length > 11 || !extension.Skip(1).All(char.IsLetterOrDigit))
        {
            return string.Empty;
        }

        return extension.ToLowerInvariant();
    }
}
