/*
 * Finds files that share a name across several folders. Callers register root folders and optional
 * glob patterns; the patterns can be loaded from or saved to a per-user config file. Scan walks
 * every root recursively and keeps names that match any pattern. It then groups the full paths by
 * filename, ignoring case. Only names found under at least two distinct roots become FileGroup
 * entries, which are returned sorted by name.
 */
using TheDivergence.Models;

namespace TheDivergence.Services;

public sealed class FileScanner
{
    private readonly List<string> _folders = new();
    private List<string> _patterns = new();

    public IReadOnlyList<string> Folders => _folders;
    public IReadOnlyList<string> Patterns => _patterns;

    public void AddFolder(string folder)
    {
        // Makes "C:\a\" and "C:\a" one entry, while a drive root such as "C:\" keeps its
        // separator; the Contains check is case-sensitive, so differently cased spellings are both
        // kept.
        var norm = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        if (!_folders.Contains(norm))
            _folders.Add(norm);
    }

    public void RemoveFolder(string folder)
    {
        // Uses the same normalization as AddFolder, so any spelling of an added folder removes it.
        var norm = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        _folders.Remove(norm);
    }

    public void SetPatterns(List<string> patterns)
    {
        // Copies the list, so later edits to the caller's list don't change the active patterns.
        _patterns = patterns.ToList();
    }

    public bool MatchesPatterns(string filename)
    {
        // With no patterns, every file matches.
        if (_patterns.Count == 0)
            return true;

        foreach (var pattern in _patterns)
        {
            if (MatchGlob(filename, pattern))
                return true;
        }
        return false;
    }

    public List<FileGroup> Scan()
    {
        // Case-insensitive keys put "Readme.md" and "README.md" into one group.
        var map = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

        foreach (var folder in _folders)
        {
            // Missing roots are skipped instead of failing the whole scan.
            if (!Directory.Exists(folder))
                continue;

            // An IO or access error stops enumeration of this root only; files already collected
            // from it stay in the map.
            try
            {
                // AttributesToSkip = 0 includes hidden and system files, which the default options
                // skip; IgnoreInaccessible passes over unreadable subfolders instead of throwing.
                foreach (var filePath in Directory.EnumerateFiles(folder, "*", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true, AttributesToSkip = 0 }))
                {
                    var filename = Path.GetFileName(filePath);
                    if (!MatchesPatterns(filename))
                        continue;

                    if (!map.TryGetValue(filename, out var list))
                    {
                        list = new List<string>();
                        map[filename] = list;
                    }

                    list.Add(Path.GetFullPath(filePath));
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        var groups = new List<FileGroup>();
        foreach (var (filename, paths) in map)
        {
            // Ensure at least 2 distinct root folders
            var distinctRoots = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var p in paths)
            {
                var dir = Path.GetDirectoryName(p);
                if (dir != null)
                {
                    foreach (var root in _folders)
                    {
                        // The appended separator stops a root like C:\src from claiming C:\src2;
                        // the first matching root in _folders order wins.
                        if (dir.Equals(root, StringComparison.OrdinalIgnoreCase) || dir.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                        {
                            distinctRoots.Add(root);
                            break;
                        }
                    }
                }
            }

            // Example: a.txt found twice under root A alone counts one root and is dropped; one
            // copy under A and one under B forms a group.
            if (distinctRoots.Count >= 2)
            {
                groups.Add(new FileGroup
                {
                    Filename = filename,
                    Paths = paths.ToList()
                });
            }
        }

        groups.Sort((a, b) => string.Compare(a.Filename, b.Filename, StringComparison.OrdinalIgnoreCase));
        return groups;
    }

    public static string ConfigPath()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        // The file is TheDivergence/patterns.conf under the ApplicationData special folder.
        return Path.Combine(appData, "TheDivergence", "patterns.conf");
    }

    public void LoadPatterns(string path)
    {
        // A missing file leaves the current patterns as they are, while an existing one replaces
        // them entirely.
        if (!File.Exists(path))
            return;

        _patterns.Clear();
        foreach (var raw in File.ReadAllLines(path))
        {
            // Blank lines and lines starting with '#' after trimming are skipped.
            var trimmed = raw.TrimEnd('\r').Trim();
            if (string.IsNullOrEmpty(trimmed) || trimmed.StartsWith('#'))
                continue;
            _patterns.Add(trimmed);
        }
    }

    public void LoadSavedPatterns()
    {
        LoadPatterns(ConfigPath());
    }

    public void SavePatterns()
    {
        var path = ConfigPath();
        // The directory is created first because WriteAllLines needs it; the file is overwritten
        // with one pattern per line.
        var dir = Path.GetDirectoryName(path);
        if (dir != null)
            Directory.CreateDirectory(dir);
        File.WriteAllLines(path, _patterns);
    }

    /// <summary>
    /// '?' matches one character and '*' matches any run; other characters compare
    /// case-insensitively. Example: "ab.cs" against "*.cs": the star is recorded at ti=0, '.' fails
    /// on 'a' and then 'b', so the star absorbs both and ".cs" matches.
    /// </summary>
    private static bool MatchGlob(string text, string pattern)
    {
        int ti = 0, pi = 0;
        int starTi = -1, starPi = -1;

        while (ti < text.Length)
        {
            if (pi < pattern.Length && (pattern[pi] == '?' || char.ToLowerInvariant(pattern[pi]) == char.ToLowerInvariant(text[ti])))
            {
                ti++;
                pi++;
            }
            else if (pi < pattern.Length && pattern[pi] == '*')
            {
                starTi = ti;
                starPi = pi;
                pi++;
            }
            else if (starPi >= 0)
            {
                // Backtrack: the last '*' swallows one more text character, and matching resumes
                // just after it.
                starTi++;
                ti = starTi;
                pi = starPi + 1;
            }
            else
            {
                // No '*' has been seen yet, so this mismatch is final.
                return false;
            }
        }

        // Once the text is used up, only trailing '*'s may remain: "a*" matches "a", but "a?" does
        // not.
        while (pi < pattern.Length && pattern[pi] == '*')
            pi++;

        return pi == pattern.Length;
    }
}
