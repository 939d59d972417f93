using TheDivergence.Models;

namespace TheDivergence.Services;

public static class FileComparator
{
    public static string ReadFile(string path)
    {
        return File.ReadAllText(path);
    }

    public static DiffResult CompareFiles(string leftPath, string rightPath)
    {
        string leftContent, rightContent;
        try
        {
            leftContent = ReadFile(leftPath);
            rightContent = ReadFile(rightPath);
        }
        catch (Exception ex) { return new DiffResult { Error = ex.Message }; }
        return ComputeDiff(leftContent, rightContent);
    }

    public static bool FilesIdentical(string pathA, string pathB)
    {
        string[] linesA, linesB;
        try
        {
            linesA = SplitLines(ReadFile(pathA));
            linesB = SplitLines(ReadFile(pathB));
        }
        catch { return false; }

        // Lines are compared after NormalizeLine, so only leading or trailing spaces and tabs are
        // ignored. An extra blank line, or a final newline on one side only, still makes the files
        // differ.
        if (linesA.Length != linesB.Length)
            return false;

        for (int i = 0; i < linesA.Length; i++)
        {
            if (NormalizeLine(linesA[i]) != NormalizeLine(linesB[i]))
                return false;
        }
        return true;
    }

    public static bool CopyFile(string source, string destination)
    {
        try
        {
            // Overwrites an existing destination; any failure returns false instead of throwing.
            File.Copy(source, destination, overwrite: true);
            return true;
        }
        catch { return false; }
    }

    public static DiffResult ComputeDiff(string leftContent, string rightContent)
    {
        var leftLines = SplitLines(leftContent);
        var rightLines = SplitLines(rightContent);

        // Compute LCS table
        var lcs = ComputeLcsTable(leftLines, rightLines);

        // Backtrack to build diff
        var lines = BuildDiffFromLcs(lcs, leftLines, rightLines);

        // Merge whitespace-only changes: when a Removed line is followed by an Added
        // line and they normalize to the same text, mark both as unchanged.
        MergeWhitespaceOnlyChanges(lines);

        // Counted after merging, so whitespace-only changes add to neither count.
        int added = 0, removed = 0;
        foreach (var dl in lines)
        {
            if (dl.Type == DiffLineType.Added) added++;
            else if (dl.Type == DiffLineType.Removed) removed++;
        }

        return new DiffResult
        {
            Lines = lines,
            AddedCount = added,
            RemovedCount = removed,
            HasChanges = added > 0 || removed > 0
        };
    }

    // ── Line splitting and normalization ──

    public static string[] SplitLines(string content)
    {
        // Null or empty content has no lines. Any other text has at least one, and a final newline
        // yields a last empty line, e.g. "a" plus newline gives "a" and "".
        if (string.IsNullOrEmpty(content))
            return Array.Empty<string>();
        // LF and CRLF endings give the same lines; a bare CR stays inside its line.
        return content.Split('\n').Select(l => l.TrimEnd('\r')).ToArray();
    }

    /// <summary>
    /// Strips leading and trailing spaces/tabs from a line for comparison.
    /// </summary>
    public static string NormalizeLine(string line)
    {
        int start = 0;
        int end = line.Length - 1;
        // Only spaces and tabs are stripped; a line made only of those becomes empty.
        while (start <= end && (line[start] == ' ' || line[start] == '\t'))
            start++;
        while (end >= start && (line[end] == ' ' || line[end] == '\t'))
            end--;
        return start > end ? string.Empty : line[start..(end + 1)];
    }

    // ── LCS-based diff ──

    /// <summary>
    /// Builds a full DP table where dp[i,j] = length of LCS of left[0..i] and right[0..j].
    /// </summary>
    private static int[,] ComputeLcsTable(string[] left, string[] right)
    {
        int m = left.Length, n = right.Length;
        // Row 0 and column 0 stay zero as the empty-prefix base case. Memory is (m+1)×(n+1) ints,
        // e.g. two 10,000-line files need about 400 MB.
        var dp = new int[m + 1, n + 1];

        for (int i = 1; i <= m; i++)
        {
            for (int j = 1; j <= n; j++)
            {
                // Exact ordinal comparison, so a whitespace-only edit first shows up as a Removed
                // and Added pair.
                if (left[i - 1] == right[j - 1])
                    dp[i, j] = dp[i - 1, j - 1] + 1;
                else
                    dp[i, j] = Math.Max(dp[i - 1, j], dp[i, j - 1]);
            }
        }
        return dp;
    }

    /// <summary>
    /// Walks the LCS table backward to produce a DiffLine list.
    /// </summary>
    private static List<DiffLine> BuildDiffFromLcs(int[,] lcs, string[] left, string[] right)
    {
        var result = new List<DiffLine>();
        int i = left.Length, j = right.Length;
        int leftNum = left.Length, rightNum = right.Length;

        // Walks from the ends back to the start, so entries are collected in reverse. leftNum and
        // rightNum always equal i and j, which makes them 1-based line numbers.
        while (i > 0 || j > 0)
        {
            if (i > 0 && j > 0 && left[i - 1] == right[j - 1])
            {
                // Match
                result.Add(new DiffLine
                {
                    Content = left[i - 1],
                    Type = DiffLineType.Unchanged,
                    LeftLine = leftNum,
                    RightLine = rightNum
                });
                i--; j--; leftNum--; rightNum--;
            }
            else if (i > 0 && (j == 0 || lcs[i - 1, j] > lcs[i, j - 1]))
            {
                // Deletion from left
                result.Add(new DiffLine
                {
                    Content = left[i - 1],
                    Type = DiffLineType.Removed,
                    LeftLine = leftNum,
                    RightLine = 0
                });
                i--; leftNum--;
            }
            else
            {
                // Insertion from right
                result.Add(new DiffLine
                {
                    Content = right[j - 1],
                    Type = DiffLineType.Added,
                    LeftLine = 0,
                    RightLine = rightNum
                });
                j--; rightNum--;
            }
        }

        result.Reverse();
        return result;
    }

    /// <summary>
    /// When a Removed run is immediately followed by an Added run,
    /// compare position-by-position. If both lines normalize to the same text, merge
    /// them into a single Unchanged entry (the actual content is taken from the left).
    /// </summary>
    private static void MergeWhitespaceOnlyChanges(List<DiffLine> lines)
    {
        // Placeholders are written in place and dropped only after the loop, so run indices stay
        // valid while scanning.
        int idx = 0;
        while (idx < lines.Count)
        {
            // Find a removed run
            if (lines[idx].Type != DiffLineType.Removed) { idx++; continue; }

            int removedStart = idx;
            while (idx < lines.Count && lines[idx].Type == DiffLineType.Removed) idx++;
            int removedCount = idx - removedStart;

            // Find a following added run
            int addedStart = idx;
            while (idx < lines.Count && lines[idx].Type == DiffLineType.Added) idx++;
            int addedCount = idx - addedStart;

            // Lines pair by position, e.g. 3 Removed then 2 Added compares the first two of each
            // and leaves the third Removed as is. A Removed run with no Added run after it pairs
            // nothing.
            int pairCount = Math.Min(removedCount, addedCount);
            for (int k = 0; k < pairCount; k++)
            {
                var r = lines[removedStart + k];
                var a = lines[addedStart + k];
                if (NormalizeLine(r.Content) == NormalizeLine(a.Content))
                {
                    // Mark as unchanged — keep the removed position for line numbering
                    lines[removedStart + k] = new DiffLine
                    {
                        Content = r.Content,
                        Type = DiffLineType.Unchanged,
                        LeftLine = r.LeftLine,
                        RightLine = a.RightLine
                    };
                    // Mark the added line for removal
                    lines[addedStart + k] = new DiffLine
                    {
                        Content = string.Empty,
                        Type = DiffLineType.Unchanged,
                        LeftLine = -1,
                        RightLine = -1
                    };
                }
            }
        }

        // Remove the placeholder entries marked with LeftLine = -1
        lines.RemoveAll(l => l.LeftLine == -1 && l.RightLine == -1);
    }
}
