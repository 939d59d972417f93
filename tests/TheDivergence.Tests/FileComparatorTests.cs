/*
 * Tests the comparator's line diff and copy helper. Diff lines carry one-based numbers, with zero
 * on the side where the line is absent. Copying reports success as a boolean.
 */
using TheDivergence.Models;
using TheDivergence.Services;

namespace TheDivergence.Tests;

public class FileComparatorTests
{
    [Fact]
    public void ComputeDiff_NumbersUnchangedRemovedAndAddedLines()
    {
        var diff = FileComparator.ComputeDiff("a\nb\nc", "a\nx\nc");

        // "b" replaced by "x" yields a removal numbered 2 on the left, then an addition numbered 2
        // on the right, with the removal listed first.
        Assert.Equal(
            new[]
            {
                ("a", DiffLineType.Unchanged, 1, 1),
                ("b", DiffLineType.Removed, 2, 0),
                ("x", DiffLineType.Added, 0, 2),
                ("c", DiffLineType.Unchanged, 3, 3)
            },
            diff.Lines.Select(l => (l.Content, l.Type, l.LeftLine, l.RightLine)));
    }

    [Fact]
    public void ComputeDiff_KeepsLeadingAndTrailingSpaceChangesUnchanged()
    {
        // Leading spaces and a trailing tab on one side still count as unchanged, and the left
        // text's content is the one kept.
        var diff = FileComparator.ComputeDiff("a\n  b\t\nc", "a\nb\nc");

        Assert.False(diff.HasChanges);
        Assert.Equal(
            new[] { ("a", 1, 1), ("  b\t", 2, 2), ("c", 3, 3) },
            diff.Lines.Select(l => (l.Content, l.LeftLine, l.RightLine)));
        Assert.All(diff.Lines, l => Assert.Equal(DiffLineType.Unchanged, l.Type));
    }

    [Fact]
    public void CopyFile_OverwritesDestination_AndFailsForMissingSource()
    {
        using var temp = new TempFolder();
        var source = temp.Write("alpha/a.txt", "new\n");
        var destination = temp.Write("beta/a.txt", "old\n");

        Assert.True(FileComparator.CopyFile(source, destination));
        Assert.True(FileComparator.FilesIdentical(source, destination));
        // A missing source gives false instead of an exception.
        Assert.False(FileComparator.CopyFile(temp.Combine("missing.txt"), destination));
    }
}
