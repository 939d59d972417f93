/*
 * Tests the folder scanner on real temporary folders. Folders are registered, and a scan groups
 * same-named files found under more than one of them. The comparator and label helpers are then
 * checked on the grouped paths. Glob patterns filter scans and persist to a config file located
 * through XDG_CONFIG_HOME.
 */
using TheDivergence.Services;

namespace TheDivergence.Tests;

public class FileScannerTests
{
    [Fact]
    public void Compare_GroupsSameNameFilesUnderTwoFolders_AndTellsWhichDiffer()
    {
        using var temp = new TempFolder();
        // The left copy sits in a subfolder, so matching is by file name at any depth, not by
        // relative path.
        var left = temp.Write("alpha/sub/a.txt", "one\ntwo\n");
        var right = temp.Write("beta/a.txt", "one\nthree\nfour\n");
        var sameLeft = temp.Write("alpha/same.txt", "same\n");
        var sameRight = temp.Write("beta/same.txt", "same\n");
        // Both copies of only.txt lie under alpha, so no group forms for it.
        temp.Write("alpha/only.txt", "x");
        temp.Write("alpha/sub/only.txt", "x");
        var scanner = new FileScanner();
        scanner.AddFolder(temp.Combine("alpha"));
        scanner.AddFolder(temp.Combine("beta"));

        var groups = scanner.Scan();

        Assert.Equal(new[] { "a.txt", "same.txt" }, groups.Select(g => g.Filename));
        Assert.Equal(new[] { left, right }, groups[0].Paths);
        Assert.Equal(new[] { sameLeft, sameRight }, groups[1].Paths);
        Assert.False(FileComparator.FilesIdentical(left, right));
        Assert.True(FileComparator.FilesIdentical(sameLeft, sameRight));
        var diff = FileComparator.CompareFiles(left, right);
        Assert.True(diff.HasChanges);
        // "one two" against "one three four" removes "two" and adds "three" and "four": 1 removed,
        // 2 added.
        Assert.Equal(2, diff.AddedCount);
        Assert.Equal(1, diff.RemovedCount);

        var missing = temp.Combine("beta/missing.txt");
        Assert.False(FileComparator.FilesIdentical(missing, temp.Combine("alpha/missing.txt")));
        // An unreadable file yields a result with Error set and no lines instead of throwing.
        var unreadable = FileComparator.CompareFiles(left, missing);
        Assert.NotNull(unreadable.Error);
        Assert.Empty(unreadable.Lines);
    }

    [Fact]
    public void Compare_TellsApartFoldersWhoseNamesStartAlike_InEitherOrder_GivenWithTrailingSeparators()
    {
        using var temp = new TempFolder();
        var inProj = temp.Write("proj/a.txt", "one\n");
        // "proj" is a string prefix of "proj-backup", so each file must be attributed by whole
        // folder names, even with trailing separators added.
        var inBackup = temp.Write("proj-backup/a.txt", "two\n");

        foreach (var order in new[] { new[] { "proj", "proj-backup" }, new[] { "proj-backup", "proj" } })
        {
            var scanner = new FileScanner();
            foreach (var name in order)
                scanner.AddFolder(temp.Combine(name) + Path.DirectorySeparatorChar);

            var group = Assert.Single(scanner.Scan());
            // Paths are sorted first because their order follows folder order, which the loop
            // varies.
            Assert.Equal(new[] { inBackup, inProj }, group.Paths.Order(StringComparer.Ordinal));
            var labels = PathLabels.ShortestDistinguishingLabels(scanner.Folders);
            // Labels follow folder order, and bare names suffice because the last segments already
            // differ.
            Assert.Equal(order, labels);
            Assert.Equal("proj-backup", PathLabels.MakeFileLabel(inBackup, scanner.Folders, labels));
        }
    }

    [Fact]
    public void AddFolder_KeepsOneEntryPerFolder_AndRemoveFolderRemovesIt()
    {
        using var temp = new TempFolder();
        var folder = temp.Combine("alpha");
        var scanner = new FileScanner();

        scanner.AddFolder(folder);
        // The ".." path resolves to the same folder, so it must not add a second entry.
        scanner.AddFolder(Path.Combine(folder, "..", "alpha"));
        Assert.Equal(new[] { folder }, scanner.Folders);

        scanner.RemoveFolder(folder);
        Assert.Empty(scanner.Folders);
    }

    [Fact]
    public void SetPatterns_FiltersScanByGlob_InAnyCase()
    {
        using var temp = new TempFolder();
        foreach (var name in new[] { "main.CPP", "io.h", "ioo.h", "notes.txt" })
        {
            temp.Write("alpha/" + name, name);
            temp.Write("beta/" + name, name);
        }
        var scanner = new FileScanner();
        scanner.AddFolder(temp.Combine("alpha"));
        scanner.AddFolder(temp.Combine("beta"));
        // "?o.h" needs exactly one character before "o.h", so io.h matches and ioo.h does not.
        // "*.cpp" matches main.CPP regardless of case.
        scanner.SetPatterns(new List<string> { "*.cpp", "?o.h" });

        Assert.Equal(new[] { "io.h", "main.CPP" }, scanner.Scan().Select(g => g.Filename));
    }

    [Fact]
    public void SavePatterns_ThenLoadSavedPatterns_GivesThemBackThroughConfigPath()
    {
        using var temp = new TempFolder();
        var previous = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        // Pointing XDG_CONFIG_HOME at the temporary folder redirects ConfigPath there. The finally
        // block restores the earlier value, even null.
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", temp.Root);
        try
        {
            Assert.Equal(temp.Combine(Path.Combine("TheDivergence", "patterns.conf")), FileScanner.ConfigPath());
            var saving = new FileScanner();
            saving.SetPatterns(new List<string> { "*.cs", "*.h" });
            saving.SavePatterns();

            var loading = new FileScanner();
            loading.LoadSavedPatterns();

            Assert.Equal(new[] { "*.cs", "*.h" }, loading.Patterns);
        }
        finally
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", previous);
        }
    }

    [Fact]
    public void LoadPatterns_SkipsBlankLinesAndComments_AndKeepsPatternsWhenFileIsMissing()
    {
        using var temp = new TempFolder();
        // Lines are trimmed and CRLF endings handled. Blank lines and lines beginning with "#"
        // after trimming are skipped.
        var path = temp.Write("patterns.conf", "*.cs\r\n\n  # headers\n  *.h  \n");
        var scanner = new FileScanner();

        scanner.LoadPatterns(path);
        Assert.Equal(new[] { "*.cs", "*.h" }, scanner.Patterns);

        // A missing file keeps the patterns already loaded instead of clearing them.
        scanner.LoadPatterns(temp.Combine("missing.conf"));
        Assert.Equal(new[] { "*.cs", "*.h" }, scanner.Patterns);
    }
}
