/*
 * One diff output line: text, change kind, and 1-based line numbers, 0 where absent.
 */
namespace TheDivergence.Models;

public enum DiffLineType : byte
{
    Unchanged = 0,
    Added = 1,
    Removed = 2
}

public sealed class DiffLine
{
    public required string Content { get; init; }
    public DiffLineType Type { get; init; }
    public int LeftLine { get; init; }
    public int RightLine { get; init; }
}
