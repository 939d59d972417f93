namespace TheDivergence.Services;

/// <summary>
/// Computes short, readable display labels for folder paths.
/// Each folder is labelled by its last path component; folders sharing that
/// name get an ancestor component in brackets to tell them apart.
/// </summary>
public static class PathLabels
{
    /// <summary>
    /// Given an ordered list of folder paths, returns a same-length list of
    /// short display labels. A folder whose last path component is unique is
    /// labelled with that component; folders sharing it are labelled
    /// "[ancestor]/name" using the nearest ancestor component that differs
    /// (or the full path when the ancestors run out).
    /// </summary>
    public static List<string> ShortestDistinguishingLabels(IReadOnlyList<string> dirs)
    {
        if (dirs.Count == 0) return new List<string>();

        // Break each path into components
        var components = new List<string[]>(dirs.Count);
        foreach (var dir in dirs)
        {
            var parts = new List<string>();
            var current = dir;
            // Collects components from last to first, e.g. on Windows C:\a\b gives b, a, C:\. A
            // root has no file name, so the root itself is used, and the loop ends when the root
            // has no parent.
            while (!string.IsNullOrEmpty(current))
            {
                var name = Path.GetFileName(current);
                if (string.IsNullOrEmpty(name)) name = current;
                parts.Add(name);
                var parent = Path.GetDirectoryName(current);
                // A parent equal to itself would loop forever.
                if (parent == current) break;
                current = parent;
            }
            components.Add(parts.ToArray());
        }

        // Group by first (last-component) name and label
        var labels = new string[dirs.Count];
        var byFirst = new Dictionary<string, List<int>>(StringComparer.OrdinalIgnoreCase);
        for (int i = 0; i < dirs.Count; i++)
        {
            // A path yielding no components is grouped under the whole path.
            var key = components[i].Length > 0 ? components[i][0] : dirs[i];
            if (!byFirst.TryGetValue(key, out var list))
            {
                list = new List<int>();
                byFirst[key] = list;
            }
            list.Add(i);
        }

        foreach (var (name, indices) in byFirst)
        {
            if (indices.Count == 1)
            {
                labels[indices[0]] = name;
            }
            else
            {
                // Find the nearest ancestor level whose components differ for all
                int maxComps = indices.Max(i => components[i].Length);
                // Kept when no level separates every folder, such as the same path listed twice;
                // labels can then repeat.
                int prefixLen = 2; // 2 = parent component (i.e. "[parent]/name")
                // One level is chosen for the whole group, the first where every member's
                // component differs; p = 2 is the parent. A path with no component past p uses its
                // full path, so the root component itself is never used. E.g. C:\x\app and
                // D:\x\app give [C:\x\app]/app and [D:\x\app]/app.
                for (int p = 2; p <= maxComps; p++)
                {
                    var prefixes = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    bool unique = true;
                    foreach (int idx in indices)
                    {
                        var pre = p < components[idx].Length ? components[idx][p - 1] : dirs[idx];
                        if (!prefixes.Add(pre)) { unique = false; break; }
                    }
                    if (unique) { prefixLen = p; break; }
                }

                foreach (int idx in indices)
                {
                    var pre = prefixLen < components[idx].Length ? components[idx][prefixLen - 1] : dirs[idx];
                    labels[idx] = "[" + pre + "]/" + name;
                }
            }
        }

        return labels.ToList();
    }

    /// <summary>
    /// Given a file's absolute directory path and the parallel lists of search folder paths
    /// and their computed display labels, returns a compact label showing the subfolder
    /// relative to the matching search folder.
    /// </summary>
    public static string MakeFileLabel(string filePath, IReadOnlyList<string> folders, IReadOnlyList<string> folderLabels)
    {
        var dir = Path.GetDirectoryName(filePath);
        // A root path has no directory and is returned unchanged.
        if (dir == null) return filePath;

        // folders and folderLabels are parallel by index; the first folder containing the file
        // wins, and no match returns the full path.
        for (int i = 0; i < folders.Count; i++)
        {
            if (dir.Equals(folders[i], StringComparison.OrdinalIgnoreCase) || dir.StartsWith(folders[i] + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                // The +1 skips the separator. sub keeps the platform separators while the join
                // uses '/'.
                var sub = dir.Length > folders[i].Length ? dir[(folders[i].Length + 1)..] : string.Empty;
                return string.IsNullOrEmpty(sub) ? folderLabels[i] : $"{folderLabels[i]}/{sub}";
            }
        }

        return filePath;
    }

    /// <summary>
    /// Like <see cref="MakeFileLabel"/> but reduces a bracketed folder label to its
    /// bracket part, producing the shorter form used in the combo box.
    /// e.g. "[parent]/name" + sub "src" → "[parent]/src"
    /// </summary>
    public static string MakeComboLabel(string filePath, IReadOnlyList<string> folders, IReadOnlyList<string> folderLabels)
    {
        var dir = Path.GetDirectoryName(filePath);
        if (dir == null) return filePath;

        for (int i = 0; i < folders.Count; i++)
        {
            if (dir.Equals(folders[i], StringComparison.OrdinalIgnoreCase) || dir.StartsWith(folders[i] + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
            {
                var sub = dir.Length > folders[i].Length ? dir[(folders[i].Length + 1)..] : string.Empty;
                var name = folderLabels[i];
                // Unbracketed labels are kept whole; "[x]/app" shortens to "[x]".
                if (name.StartsWith('['))
                {
                    int close = name.IndexOf("]/", StringComparison.Ordinal);
                    if (close >= 0) name = name[..(close + 1)];
                }
                return string.IsNullOrEmpty(sub) ? name : $"{name}/{sub}";
            }
        }
        return filePath;
    }
}
