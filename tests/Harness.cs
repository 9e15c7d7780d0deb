using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Threading;
using Xunit;
using Zenvafen.App.Vault.Avalonia;
using Zenvafen.App.Vault.Avalonia.Dialogs;
using Zenvafen.Stubs;

[assembly: AvaloniaTestApplication(typeof(Zenvafen.App.Vault.Avalonia.Tests.Harness))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zenvafen.App.Vault.Avalonia.Tests;

/// <summary>
/// Runs the app as the desktop start does, with the tunnel stand-in on a free port, and plays the user and the phone.
/// </summary>
public static class Harness
{
    /// <summary>
    /// One relay per test run; later StartApp calls reuse it.
    /// </summary>
    private static string? tunnel;

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public static async Task<App> StartApp(string? tunnelServiceUri = null)
    {
        // Port 0 picks a free port. Urls gives the bound address once the relay has started.
        tunnel ??= (await ZenvafenApp.StartRelay("http://127.0.0.1:0")).Urls.First();
        // Set before the window is shown, because the context reads it at start.
        Environment.SetEnvironmentVariable("ZENVAFEN_TUNNEL_SERVICE_URI", tunnelServiceUri ?? tunnel);
        var app = (App)Application.Current!;
        // Every test restarts the app in the one shared Application, as the desktop start does.
        app.Context = null!;
        app.HomePage = new MainWindow();
        app.HomePage.Show();
        // InitializeAsync opens the test runner's own first argument as a vault file.
        Assert.StartsWith("File not found", await ErrorShown(app));
        Assert.Equal("Tunnel Service : " + (tunnelServiceUri ?? tunnel), app.HomePage.FindControl<TextBlock>("StatusTextBlock")!.Text);
        return app;
    }

    /// <summary>
    /// Runs queued UI jobs between checks and fails after 500 tries of about 20 ms each.
    /// </summary>
    public static async Task Until(Func<bool> condition)
    {
        for (var i = 0; !condition(); i++)
        {
            Assert.True(i < 500, "timed out");
            Dispatcher.UIThread.RunJobs();
            await Task.Delay(20);
        }
    }

    /// <summary>The phone: takes the QR text with Copy QR CODE text, scans it, then the user types the code.</summary>
    public static async Task Pair(App app, Func<string, string>? typed = null)
    {
        await Until(() => app.HomePage.QrPanel.IsVisible);
        var clipboard = app.HomePage.Clipboard!;
        // Clearing first ensures the QR text read below is the new one, not the text from an
        // earlier pairing.
        await clipboard.ClearAsync();
        app.HomePage.QrPanel.OnCopyQrCodeClicked(app.HomePage.QrPanel, new RoutedEventArgs());
        string? qrText = null;
        await Until(() => !string.IsNullOrEmpty(qrText = clipboard.GetTextAsync().GetAwaiter().GetResult()));
        var code = await ZenvafenApp.Scan(qrText!);

        InputDialog? dialog = null;
        await Until(() => (dialog = app.HomePage.OwnedWindows.OfType<InputDialog>().FirstOrDefault()) != null);
        // typed lets a test enter an empty or altered code instead.
        dialog!.FindControl<TextBox>("InputBox")!.Text = typed == null ? code : typed(code);
        Click(dialog.FindControl<Button>("OkButton")!);
    }

    /// <summary>Saves files of these names, made in dir, into dir/test.vault, as Save into Vault file does.</summary>
    public static async Task<string> MakeVault(App app, string dir, params string[] names)
    {
        foreach (var name in names)
        {
            File.WriteAllText(Path.Combine(dir, name), "content of " + name);
        }
        app.Context.VaultInit();
        // VaultInit first, so files from an earlier job don't end up in this vault.
        app.Context.VaultHelper.AddPaths(names.Select(name => Path.Combine(dir, name)).ToList());
        var vault = Path.Combine(dir, "test.vault");
        // Not awaited yet: the save waits for pairing, which Pair then completes.
        var save = app.Context.VaultSaveNew(vault);
        await Pair(app);
        Assert.True((await save).IsSuccess());
        return vault;
    }

    /// <summary>Opens the vault as File > Open Vault does and answers the names the vault panel lists.</summary>
    public static async Task<string[]> OpenedNames(App app, string vault)
    {
        var open = app.DoVaultOpen(vault);
        await Pair(app);
        Assert.True((await open).IsSuccess());
        Assert.True(app.HomePage.VaultPanel.IsVisible);
        return app.HomePage.VaultPanel.FileCollection.ToArray();
    }

    public static async Task<string?> ErrorShown(App app)
    {
        Window? box = null;
        await Until(() => (box = app.HomePage.OwnedWindows.FirstOrDefault(w => w.Title == "ERROR")) != null);
        box!.Close();
        return box.GetLogicalDescendants().OfType<TextBlock>().First().Text;
    }

    /// <summary>Clicks the button or menu item of that text under parent, or parent itself.</summary>
    public static void Click(Control parent, string? text = null)
    {
        // Matches only string content or headers, so access-key text must be given as written,
        // e.g. "Go to _Main Screen".
        var control = text == null ? parent : parent.GetLogicalDescendants().OfType<Control>()
            .First(c => c is Button { Content: string content } && content == text
                || c is MenuItem { Header: string header } && header == text);
        control.RaiseEvent(new RoutedEventArgs(control is MenuItem ? MenuItem.ClickEvent : Button.ClickEvent));
    }
}
