using System;

namespace Zenvafen.App.Vault.Client;

/// <summary>
/// An opened vault file: its path, its id, its key and its decrypted zip archive.
/// </summary>
public class VaultWrapper
{
    public VaultWrapper(string file, Guid id, byte[] key, byte[] archive)
    {
        File = file;
        Id = id;
        Key = key;
        Archive = archive;
    }

    public string File { get; }

    public Guid Id { get; }

    public byte[] Key { get; }

    public byte[] Archive { get; }
}
