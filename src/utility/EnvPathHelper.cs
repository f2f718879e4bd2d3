using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace ExportAlias2027
{
    public static class EnvPathHelper
    {
        /// <summary>
        /// Ensures the specified full path is at the beginning of the PATH environment variable.
        /// Performs a deterministic path comparison.
        /// </summary>
        /// <param name="targetPath">The full directory path to move to the front.</param>
        public static void RepositionPathToFront(string targetPath)
        {
            // Callers must pass a directory; null or blank throws instead of leaving PATH
            // unchanged.
            if (string.IsNullOrWhiteSpace(targetPath))
                throw new ArgumentException("Target path cannot be null or empty.", nameof(targetPath));

            // Access the environment variable
            string currentPath = Environment.GetEnvironmentVariable("PATH") ?? string.Empty;

            // Resolve absolute path for reliable comparison
            string normalizedTarget = Path.GetFullPath(targetPath);

            // Split by the OS-specific path separator
            string[] pathEntries = currentPath.Split(Path.PathSeparator);

            // Determine comparison rules: Case-insensitive on Windows, case-sensitive on Unix-based systems
            var comparisonType = RuntimeInformation.IsOSPlatform(OSPlatform.Windows)
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;

            // Base Condition: Check if target is already the first entry
            string firstEntry = pathEntries.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p));
            // This is null when PATH is empty or all blank, and the target is then inserted
            // directly.
            if (firstEntry != null)
            {
                bool isFirstMatch;
                // GetFullPath resolves relative entries against the current directory and throws
                // on malformed ones.
                try
                {
                    // Verify absolute path equality of the current first entry
                    isFirstMatch = Path.GetFullPath(firstEntry).Equals(normalizedTarget, comparisonType);
                }
                catch (Exception)
                {
                    // Fallback if the first entry is malformed or broken on disk
                    isFirstMatch = firstEntry.Trim().Equals(targetPath.Trim(), comparisonType);
                }

                // If it is already at the front, return without making any changes
                if (isFirstMatch)
                {
                    // On this early return, blank entries and later duplicates stay as they are.
                    return;
                }
            }

            // Separate targeted entry from the rest while ignoring empty or whitespace segments
            var remainingEntries = pathEntries
                .Where(p =>
                {
                    // Blank segments are dropped from the rebuilt PATH.
                    if (string.IsNullOrWhiteSpace(p))
                    {
                        return false;
                    }

                    try
                    {
                        // Every entry that resolves to the target is removed, not just the first.
                        // A trailing separator still makes the full paths differ.
                        return !Path.GetFullPath(p).Equals(normalizedTarget, comparisonType);
                    }
                    catch (Exception)
                    {
                        // For an entry that cannot be resolved, the raw trimmed strings are
                        // compared instead.
                        return !p.Trim().Equals(targetPath.Trim(), comparisonType);
                    }
                })
                .ToList();

            // Re-insert the clean targetPath at the very first position
            remainingEntries.Insert(0, targetPath);

            // Join back together and set to Process scope
            string newPath = string.Join(Path.PathSeparator.ToString(), remainingEntries);
            // Only this process and children started afterwards see the change. Example:
            // "C:\x;;C:\y;C:\x" with target "C:\y" becomes "C:\y;C:\x;C:\x". The target is
            // inserted as passed, not normalized.
            Environment.SetEnvironmentVariable("PATH", newPath, EnvironmentVariableTarget.Process);
        }
    }
}
