/*
 * Tests folder and file labels that keep folders sharing a last name apart.
 */
using TheDivergence.Services;

namespace TheDivergence.Tests;

public class PathLabelsTests
{
    private static readonly string Root = Path.Combine(Path.GetTempPath(), "labels");

    [Fact]
    public void FolderAndFileLabels_TellApartFoldersOfTheSameName()
    {
        var folders = new[] { Path.Combine(Root, "one", "proj"), Path.Combine(Root, "two", "proj"), Path.Combine(Root, "other") };

        var labels = PathLabels.ShortestDistinguishingLabels(folders);

        // Both "proj" folders get their differing parent in brackets, while the unique "other"
        // stays bare.
        Assert.Equal(new[] { "[one]/proj", "[two]/proj", "other" }, labels);
        var file = Path.Combine(folders[1], "src", "a.cs");
        Assert.Equal("[two]/proj/src", PathLabels.MakeFileLabel(file, folders, labels));
        // The combo label drops the folder name itself, keeping the bracketed parent and the
        // file's subfolder.
        Assert.Equal("[two]/src", PathLabels.MakeComboLabel(file, folders, labels));
        Assert.Equal("other", PathLabels.MakeFileLabel(Path.Combine(folders[2], "a.cs"), folders, labels));
    }
}
