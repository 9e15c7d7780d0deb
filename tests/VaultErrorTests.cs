/*
 * Error-path tests that drive the headless app through Harness. Each test starts a job on a vault
 * or a forged file in its own temp folder and plays the phone and the user where pairing is
 * reached. It then checks the text of the ERROR box, the job's response and the panel shown
 * afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Xunit;
using static Zenvafen.App.Vault.Avalonia.Tests.Harness;

namespace Zenvafen.App.Vault.Avalonia.Tests;

public class VaultErrorTests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own temp folder.
    /// </summary>
    private readonly string dir = Directory.CreateTempSubdirectory("vault-test").FullName;

    [AvaloniaFact]
    public async Task PairingCode_EmptyOrWrong_IsAnError()
    {
        var app = await StartApp();
        var vault = await MakeVault(app, dir, "a.txt");

        var open = app.DoVaultOpen(vault);
        // The typed callback replaces the real code with an empty entry.
        await Pair(app, code => "");
        Assert.StartsWith("Could not pair with your ZENVAFEN app b/c you did not enter", await ErrorShown(app));
        Assert.True((await open).IsError());

        open = app.DoVaultOpen(vault);
        // This picks a code that can never match: if the real code is 000000 it types 000001,
        // otherwise 000000.
        await Pair(app, code => code == "000000" ? "000001" : "000000");
        Assert.StartsWith("Could not pair with your ZENVAFEN app b/c the Pairing Code is wrong", await ErrorShown(app));
        Assert.True((await open).IsError());
        Assert.True(app.HomePage.HomePanel.IsVisible);
    }

    [AvaloniaFact]
    public async Task CancelOnQrPanel_StopsWaiting_GoesHome()
    {
        var app = await StartApp();
        var vault = await MakeVault(app, dir, "a.txt");

        var open = app.DoVaultOpen(vault);
        await Until(() => app.HomePage.QrPanel.IsVisible);
        Click(app.HomePage.QrPanel, "Cancel");
        Assert.Equal("Cancelled by user", await ErrorShown(app));
        Assert.True((await open).IsError());
        Assert.True(app.HomePage.HomePanel.IsVisible);
        // Once the polling has been cancelled, a further cancel request reports false.
        Assert.False(app.DoCancelQrCodePolling());
    }

    [AvaloniaFact]
    public async Task BadFilesAndFolders_AreErrors()
    {
        var app = await StartApp();
        var vault = await MakeVault(app, dir, "a.txt");

        // A plain text file fails the header check before any key request, so no pairing step is
        // needed.
        await app.DoVaultOpen(Path.Combine(dir, "a.txt"));
        Assert.StartsWith("Not a vault file", await ErrorShown(app));

        var forged = Path.Combine(dir, "forged.vault");
        // This makes 4 + 60 = 64 bytes, which passes the 48-byte header check and leaves 16 bytes
        // of ciphertext. Pairing succeeds, but the zero tag does not authenticate.
        File.WriteAllBytes(forged, [.. "ZVLT"u8, .. new byte[60]]);
        var open = app.DoVaultOpen(forged);
        await Pair(app);
        Assert.Equal("The key from your ZENVAFEN app does not open this vault", await ErrorShown(app));
        await open;

        app.Context.VaultInit();
        // VaultInit emptied the list, so the save stops before asking for a key.
        var save = await app.Context.VaultSaveNew(Path.Combine(dir, "empty.vault"));
        Assert.Equal("There are no files to save into the vault", save.Message);
        Assert.False(File.Exists(Path.Combine(dir, "empty.vault")));

        // ReadVault runs before the folder check, so pairing still happens before the error shows.
        Directory.CreateDirectory(Path.Combine(dir, "test.content"));
        var extract = app.DoVaultOpenExtractView(vault);
        await Pair(app);
        Assert.StartsWith("The content folder is already there", await ErrorShown(app));
        await extract;

        var lonely = Directory.CreateDirectory(Path.Combine(dir, "lonely.content")).FullName;
        // An existing folder counts as a close command, and the vault name derived from it,
        // lonely.vault, is missing. The folder survives because deletion comes only after a write.
        await app.DoProcessCommandLine(lonely);
        Assert.StartsWith("File not found: " + Path.Combine(dir, "lonely.vault"), await ErrorShown(app));
        Assert.True(Directory.Exists(lonely));

        // A root folder that cannot be made stops the start with a fatal error.
        Directory.CreateDirectory(Path.Combine(dir, "Documents"));
        // A plain file already holds this name, so no folder can be made at this path.
        File.WriteAllText(Path.Combine(dir, "Documents", "DorsaVik"), "");
        // The variables are restored in the finally block so later tests see the real home again.
        var (home, config) = (Environment.GetEnvironmentVariable("HOME"), Environment.GetEnvironmentVariable("XDG_CONFIG_HOME"));
        Environment.SetEnvironmentVariable("HOME", dir);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
        try
        {
            // Clearing Context and showing a new window reruns the start-up, as StartApp does.
            app.Context = null!;
            app.HomePage = new MainWindow();
            app.HomePage.Show();
            await Until(() => app.HomePage.DonePanel.IsEffectivelyVisible);
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        }
        Assert.Equal("Fatal Error", app.HomePage.DonePanel.TitleHeader.Title);
        Assert.StartsWith("Cannot continue b/c of the following error: Cannot create folder", app.HomePage.DonePanel.MessageLabel.Text);
    }

    [AvaloniaFact]
    public async Task TunnelUnreachable_IsAnError()
    {
        // Binding port 0 gets a free port; stopping the listener leaves nothing listening there,
        // so connections are refused.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var app = await StartApp($"http://127.0.0.1:{closedPort}");
        var forged = Path.Combine(dir, "forged.vault");
        File.WriteAllBytes(forged, [.. "ZVLT"u8, .. new byte[60]]);

        var open = app.DoVaultOpen(forged);
        // The tunnel is never reached, so the error shows without any pairing.
        Assert.StartsWith($"Could not reach the tunnel service http://127.0.0.1:{closedPort}", await ErrorShown(app));
        Assert.True((await open).IsError());
    }
}
