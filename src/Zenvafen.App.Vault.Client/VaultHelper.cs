using System.Collections.Generic;
using System.IO;

namespace Zenvafen.App.Vault.Client;

/// <summary>
/// The files of a vault: entry name (with '/' between folders) to the path of the file.
/// </summary>
public class VaultHelper
{
    public Dictionary<string, string> Files { get; } = new Dictionary<string, string>();

    /// <summary>
    /// Adds files, and the files of folders as folder/sub/file; a name already there is skipped.
    /// Answers the names it added.
    /// </summary>
    public List<string> AddPaths(List<string> paths)
    {
        var added = new List<string>();
        foreach (var path in paths)
        {
            if (Directory.Exists(path))
            {
                var parent = Path.GetDirectoryName(Path.GetFullPath(path).TrimEnd(Path.DirectorySeparatorChar))!;
                foreach (var file in Directory.EnumerateFiles(path, "*", SearchOption.AllDirectories))
                {
                    Add(Path.GetRelativePath(parent, file).Replace(Path.DirectorySeparatorChar, '/'), file, added);
                }
            }
            else
            {
                Add(Path.GetFileName(path), path, added);
            }
        }
        return added;
    }

    private void Add(string name, string path, List<string> added)
    {
        if (Files.TryAdd(name, path))
        {
            added.Add(name);
        }
    }
}
