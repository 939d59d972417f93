/*
 * Holds diff lines, added and removed counts, and an error message when file reading failed.
 */
namespace TheDivergence.Models;

public sealed class DiffResult
{
    public List<DiffLine> Lines { get; init; } = new();
    public bool HasChanges { get; set; }
    public int AddedCount { get; set; }
    public int RemovedCount { get; set; }
    public string? Error { get; set; }
}
