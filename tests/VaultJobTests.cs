/*
 * Happy-path tests for the vault jobs: new vault by drag and drop, extraction by command-line
 * argument, open, extract and save back, and save back by folder argument, plus the menu checks.
 * Each test pairs through Harness and verifies the result by reopening the vault and reading the
 * names its panel lists.
 */
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Input.Raw;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using Xunit;
using Zenvafen.App.Vault.Avalonia.Dialogs;
using Zenvafen.App.Vault.Avalonia.ViewModels;
using static Zenvafen.App.Vault.Avalonia.Tests.Harness;

namespace Zenvafen.App.Vault.Avalonia.Tests;

public class VaultJobTests
{
    private readonly string dir = Directory.CreateTempSubdirectory("vault-test").FullName;

    [AvaloniaFact]
    public async Task NewVault_DroppedFilesAndFolder_RemoveOne_SavedIntoVault()
    {
        var app = await StartApp();
        File.WriteAllText(Path.Combine(dir, "a.txt"), "a");
        File.WriteAllText(Path.Combine(dir, "b.txt"), "b");
        Directory.CreateDirectory(Path.Combine(dir, "docs", "sub"));
        File.WriteAllText(Path.Combine(dir, "docs", "sub", "c.txt"), "c");
        await app.DoVaultNew();
        var panel = app.HomePage.NewVaultPanel;
        Assert.True(panel.IsVisible);

        var storage = app.HomePage.StorageProvider;
        var data = new DataObject();
        // There are four items with a.txt twice. AddPaths skips a name that is already there, and
        // the folder adds docs/sub/c.txt, so 3 files are expected.
        data.Set(DataFormats.Files, new IStorageItem[]
        {
            (await storage.TryGetFileFromPathAsync(Path.Combine(dir, "a.txt")))!,
            (await storage.TryGetFileFromPathAsync(Path.Combine(dir, "b.txt")))!,
            (await storage.TryGetFolderFromPathAsync(Path.Combine(dir, "docs")))!,
            (await storage.TryGetFileFromPathAsync(Path.Combine(dir, "a.txt")))!,
        });
        Point? point = null;
        // TranslatePoint gives null until the list has been laid out, so the test waits for it.
        await Until(() => (point = panel.VaultContentList.TranslatePoint(new Point(20, 20), app.HomePage)) != null);
        app.HomePage.DragDrop(point!.Value, RawDragEventType.DragEnter, data, DragDropEffects.Copy);
        app.HomePage.DragDrop(point.Value, RawDragEventType.Drop, data, DragDropEffects.Copy);
        await Until(() => panel.FileCollection.Count == 3);
        Assert.Equal("3 files", panel.FileCount);

        // Selecting b.txt first makes -Remove act on it, which leaves two files.
        panel.VaultContentList.SelectedItems!.Add("b.txt");
        Click(panel, "-Remove");
        Assert.Equal(new[] { "a.txt", "docs/sub/c.txt" }, panel.FileCollection);
        Assert.Equal("2 files", panel.FileCount);

        // The save picker's Context call
        var vault = Path.Combine(dir, "new.vault");
        var save = app.Context.VaultSaveNew(vault);
        await Pair(app);
        Assert.True((await save).IsSuccess());
        Assert.Equal("ZVLT"u8.ToArray(), File.ReadAllBytes(vault)[..4]);
        Assert.Equal(new[] { "a.txt", "docs/sub/c.txt" }, await OpenedNames(app, vault));
    }

    [AvaloniaFact]
    public async Task ExtractByArgument_WritesContentFolder_ShowsDone()
    {
        var app = await StartApp();
        var vault = await MakeVault(app, dir, "a.txt", "b.txt");
        // The source file is deleted so the next check proves the text comes from the vault, not
        // from the disk.
        File.Delete(Path.Combine(dir, "a.txt"));

        // The argument is a file, not a folder, so the command line treats it as a vault to
        // extract.
        var job = app.DoProcessCommandLine(vault);
        await Pair(app);
        await job;

        // The content folder is named after the vault: test.vault gives test.content.
        var content = Path.Combine(dir, "test.content");
        Assert.Equal("content of a.txt", File.ReadAllText(Path.Combine(content, "a.txt")));
        Assert.True(File.Exists(Path.Combine(content, "b.txt")));
        Assert.True(app.HomePage.DonePanel.IsVisible);
        Assert.Equal(content, app.HomePage.DonePanel.Path);
        await app.HomePage.Clipboard!.ClearAsync();
        Click(app.HomePage.DonePanel.MessageLabel.ContextMenu!, "Copy Path");
        await Until(() => app.HomePage.Clipboard!.GetTextAsync().GetAwaiter().GetResult() == content);
        Click(app.HomePage.DonePanel, "OK");
        Assert.True(app.HomePage.HomePanel.IsVisible);
    }

    [AvaloniaFact]
    public async Task OpenVault_Extract_SaveContentBack_RewritesVault()
    {
        var app = await StartApp();
        var vault = await MakeVault(app, dir, "a.txt", "b.txt");

        Assert.Equal(new[] { "a.txt", "b.txt" }, await OpenedNames(app, vault));
        // The subtitle matches the vault path in full because dir comes from FullName.
        Assert.Equal(vault, app.HomePage.VaultPanel.FindControl<Controls.PanelHeader>("HeaderPanel")!.Subtitle);
        Assert.Equal("2 files", app.HomePage.VaultPanel.FileCount);

        Click(app.HomePage.VaultPanel, "Extract into Content Folder");
        await Until(() => app.HomePage.ExtractedPanel.IsVisible);
        var content = Path.Combine(dir, "test.content");
        Assert.Equal(content, app.HomePage.ExtractedPanel.ContentFolderTextInput.Text);
        // After VaultOpen, VaultHelper maps each name into test.content, which now exists, so this
        // copy is built from the extracted files before they change.
        var copy = app.Context.VaultSaveNew(Path.Combine(dir, "copy.vault"));
        await Pair(app);
        Assert.True((await copy).IsSuccess());
        File.Delete(Path.Combine(content, "b.txt"));
        File.WriteAllText(Path.Combine(content, "c.txt"), "c");

        Click(app.HomePage.ExtractedPanel, "Save Content back into Vault");
        // Saving back reads the vault again, so a second pairing is needed.
        await Pair(app);
        await Until(() => app.HomePage.DonePanel.IsVisible);
        Assert.False(Directory.Exists(content));
        Assert.Equal(new[] { "a.txt", "c.txt" }, await OpenedNames(app, vault));
        // The copy keeps a.txt and b.txt, which shows it did not follow the later edits.
        Assert.Equal(new[] { "a.txt", "b.txt" }, await OpenedNames(app, Path.Combine(dir, "copy.vault")));
    }

    [AvaloniaFact]
    public async Task SaveContentByFolderArgument_RewritesVault_DeletesFolder()
    {
        var app = await StartApp();
        var vault = await MakeVault(app, dir, "a.txt");
        var content = Directory.CreateDirectory(Path.Combine(dir, "test.content")).FullName;
        File.WriteAllText(Path.Combine(content, "d.txt"), "d");

        // The trailing separator is trimmed before the vault name is derived, so test.content/
        // still leads to test.vault.
        var job = app.DoProcessCommandLine(content + "/");
        await Pair(app);
        await job;

        Assert.True(app.HomePage.DonePanel.IsVisible);
        Assert.Equal(vault, app.HomePage.DonePanel.Path);
        Assert.Contains(vault, app.HomePage.DonePanel.MessageLabel.Inlines!.Text);
        Assert.False(Directory.Exists(content));
        Assert.Equal(new[] { "d.txt" }, await OpenedNames(app, vault));
    }

    [AvaloniaFact]
    public async Task Menus_Test_GoToMain_TestProgress()
    {
        var app = await StartApp();
        Click(app.HomePage, "Test");
        Assert.True(app.HomePage.ProcessingPanel.IsVisible);
        Click(app.HomePage, "Go to _Main Screen");
        Assert.True(app.HomePage.HomePanel.IsVisible);

        Click(app.HomePage, "Test _Progress");
        ProgressDialog? dialog = null;
        await Until(() => (dialog = app.HomePage.OwnedWindows.OfType<ProgressDialog>().FirstOrDefault()) != null);
        var offUiThread = false;
        ((ProgressDialogViewModel)dialog!.DataContext!).PropertyChanged += (_, _) => offUiThread |= !Dispatcher.UIThread.CheckAccess();
        // The completion message arrives in a box titled ERROR, which is how ErrorShown finds it.
        Assert.Equal("Processing completed successfully!", await ErrorShown(app));
        Assert.False(offUiThread);
        // No owned window is left, so the progress dialog closed as well.
        Assert.Empty(app.HomePage.OwnedWindows);
    }
}
