/*
 * Paths sharing one filename, found under two or more scanned root folders.
 */
namespace TheDivergence.Models;

public sealed class FileGroup
{
    public required string Filename { get; init; }
    public required List<string> Paths { get; init; }
    public bool HasDifferences { get; set; }
    public double DiffPercentage { get; set; }
}
