/*
 * Runs an Avalonia desktop front end for a vault workflow. It builds the main window, creates a
 * VaultContext rooted in a folder under the user's documents, and sends the first command-line
 * argument either to open-and-extract or to save-and-close. It also implements IUserInteraction,
 * so the context can push QR codes, alerts, input prompts and status text into the window's
 * panels. Most screen changes call HomePage.HideAll and then show one panel. Operations return
 * ResponseModel results: on error they call ShowError and stop, and on success they end in Done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Platform.Storage;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Themes.Fluent;
using Obvino.Common.Client.Api;
using Obvino.Common.Client.UI;
using Obvino.Common.Http;
using Zenvafen.App.Vault.Avalonia.Dialogs;
using Zenvafen.App.Vault.Avalonia.ViewModels;
using Zenvafen.App.Vault.Client;
using Zenvafen.Client.Context;

namespace Zenvafen.App.Vault.Avalonia;

public partial class App : Application, IUserInteraction
{
    /// <summary>
    /// Assigned only under a classic desktop lifetime; nearly every method here dereferences it, so
    /// InitializeAsync and the UI handlers assume it is set.
    /// </summary>
    public MainWindow HomePage;
    public string AppRootPath
    {
        get
        {
            // Computed on every read rather than cached, combining the documents folder with a
            // fixed subfolder name.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DorsaVik");
        }
    }
    /// <summary>
    /// Stays null until PrepareContext succeeds; InitializeAsync uses that null to stop early.
    /// </summary>
    public VaultContext Context { get; set; }
    public override void Initialize()
    {
        AvaloniaXamlLoader.Load(this);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // The window must exist before InitializeAsync runs, because ResetVault and the
            // interaction callbacks write into its panels.
            HomePage = new MainWindow();
            desktop.MainWindow = HomePage;
            PrepareHomePages();
        }
        base.OnFrameworkInitializationCompleted();
    }

    public async Task InitializeAsync()
    {
        // Order matters: the context must exist before ResetVault and command-line handling, which
        // both use it.
        await PrepareContext();
        if (Context == null)
        {
            // PrepareContext has already replaced the UI with the fatal-error panel.
            return;
        }
        ResetVault();
        var args = Environment.GetCommandLineArgs();
        // Environment.GetCommandLineArgs puts the executable at index 0, so args[1] is the first
        // user argument; any later arguments are ignored.
        if (args.Length > 1)
        {
            await DoProcessCommandLine(args[1]);
        }
    }
    public void ResetVault()
    {
        // Requires a non-null Context; after reinitialising the vault it refreshes both file
        // panels from the context's new state.
        Context.VaultInit();
        HomePage.NewVaultPanel.InitFileCollectionFromContext();
        HomePage.VaultPanel.InitFileCollectionFromContext();
    }
    public async Task PrepareContext()
    {
        // Creates the context only once, so repeated calls keep the existing instance.
        if (Context == null)
        {
            var contextResponse = await VaultContext.CreateInitialized(AppRootPath, this);
            if (contextResponse.IsSuccess())
            {
                Context = contextResponse.Data;
            }
            else
            {
                // Context remains null, and the done panel shows the message with no Done button.
                DoneWithFatalError("Cannot continue b/c of the following error: " + contextResponse.Message);
            }
        }
    }

    public void SetStatus(string status)
    {
        HomePage.StatusTextBlock.Text = status;
    }

    public void SetTheme()
    {
    }
    public void PrepareHomePages()
    {

    }

    public void SetQrTitle(string title, string subtitle)
    {
        ((IUserInteraction)this).SetDescription(title, subtitle);
    }

    void IUserInteraction.ShowUsernameWindow(Action<string> continueWithUsername)
    {
        // Username entry has no UI here, so any caller gets NotSupportedException.
        throw new NotSupportedException();
    }

    void IUserInteraction.ShowQrCodeWindow(string sessionId, string qrString)
    {
        HomePage.HideAll();
        HomePage.QrPanel.SetQrCodeContent(qrString);
        HomePage.QrPanel.IsVisible = true;
    }
    /// <summary>
    /// Does the same work as the synchronous version and returns an already completed task.
    /// </summary>
    Task IUserInteraction.ShowQrCodeWindowAsync(string sessionId, string qrString)
    {
        HomePage.HideAll();
        HomePage.QrPanel.SetQrCodeContent(qrString);
        HomePage.QrPanel.IsVisible = true;
        return Task.CompletedTask;
    }
    void IUserInteraction.HideQrCodeWindow(string sessionId)
    {
        HomePage.HideAll();
        // Clears the QR content and then shows the processing panel in its place.
        HomePage.QrPanel.SetQrCodeContent(string.Empty);
        HomePage.ProcessingPanel.IsVisible = true;
    }

    void IUserInteraction.ShowMessageWindow(string title)
    {
    }

    void IUserInteraction.ShowMessage(string message)
    {
        HomePage.DisplayAlert("Message", message, "OK");
    }

    void IUserInteraction.ShowError(string message)
    {
        HomePage.DisplayAlert("ERROR", message, "OK");
    }

    async Task<HttpResponseModel<StringResponse>> IUserInteraction.GetUserInputAsync(string inputContext)
    {
        // The "pairing-code" key gets a readable prompt, and any other context string is used
        // verbatim as the title.
        var title = inputContext == "pairing-code" ? "Pairing Code from ZENVAFEN app:" : inputContext;
        var text = await HomePage.ShowInput(title);
        // Empty or whitespace-only input becomes an error response rather than a success carrying
        // blank text.
        if (string.IsNullOrWhiteSpace(text))
        {
            return CommonContext.ErrorStringResponse(
                "Could not pair with your ZENVAFEN app b/c you did not enter a Pairing Code! Please try again!");
        }
        return CommonContext.SuccessStringResponse(text);
    }

    void IUserInteraction.HideMessageWindow()
    {
    }

    void IUserInteraction.SetDescription(string title, string subtitle)
    {
        HomePage.QrPanel.SetTitle(title, subtitle);
    }

    void IUserInteraction.SetTunnelServiceUri(string tunnelServiceUri)
    {
        SetStatus("Tunnel Service : " + tunnelServiceUri);
    }



    /// <summary>
    /// Unlike the interface ShowError, this uses the window's own error display and falls back to
    /// the home panel when nothing is visible, so the window is not left blank.
    /// </summary>
    public void ShowError(string message)
    {
        HomePage.ShowError(message);
        if (HomePage.IsAllHidden())
        {
            DoHome();
        }
    }
    public void Shutdown()
    {
        // Prefers an orderly desktop shutdown and falls back to exiting the process with code 0
        // under any other lifetime.
        if (global::Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            lifetime.Shutdown();
        }
        else
        {
            Environment.Exit(0);
        }
    }

    public void DoHome()
    {
        HomePage.HideAll();
        HomePage.HomePanel.IsVisible = true;
    }

    public void ShowProcessing()
    {
        HomePage.HideAll();
        HomePage.ProcessingPanel.IsVisible = true;
    }
    public async void OnStartProcessing(object? sender, RoutedEventArgs e)
    {
        var files = new List<string> { "file1.txt", "file2.txt", "file3.txt" };

        var viewModel = new ProgressDialogViewModel();
        var dialog = new ProgressDialog
        {
            DataContext = viewModel,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };

        // Background processing — fire and forget
        viewModel.RunAsync(files);

        // Modal behavior via ShowDialog
        var result = await dialog.ShowDialog<bool>(HomePage);
        // A true dialog result reports success, while false reports cancel or failure; both texts
        // go through ShowError.
        if (result)
            ShowError("Processing completed successfully!");
        else
            ShowError("Processing was cancelled or failed.");
    }

    public async Task<ResponseModel> DoVaultOpen(string vaultFile = null)
    {
        // A null or blank path opens a single-file picker; otherwise the given path is used
        // directly, as with the command line.
        if (string.IsNullOrWhiteSpace(vaultFile))
        {
            var provider = HomePage.Window.StorageProvider;
            // Use the async method directly
            var result = await provider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = "Select .vault file to open",
                AllowMultiple = false,
            });

            if (result.Count < 1)
            {
                // Cancelling returns an error response without showing it, so callers such as
                // DoVaultOpenExtractView stop quietly.
                return Context.ErrorResponse("Cancelled by user");
            }

            vaultFile = result[0].TryGetLocalPath();
        }

        // The QR panel title is set before VaultOpen so that, if shown, it names the file being
        // opened.
        SetQrTitle("Opening Vault:", vaultFile);
        var vaultWrapperResponse = await Context.VaultOpen(vaultFile);
        if (vaultWrapperResponse.IsError())
        {
            ShowError(vaultWrapperResponse.Message);
            return vaultWrapperResponse;
        }
        HomePage.HideAll();
        // FileInfo.FullName turns a relative command-line path into an absolute one for the
        // header.
        HomePage.VaultPanel.HeaderPanel.Subtitle = new FileInfo(vaultFile).FullName;
        HomePage.VaultPanel.InitFileCollectionFromContext();
        HomePage.VaultPanel.IsExpanded = true;
        HomePage.VaultPanel.IsVisible = true;
        return Context.SuccessResponse();
    }
    public async Task DoVaultNew()
    {
        HomePage.HideAll();
        ResetVault();

        HomePage.NewVaultPanel.IsVisible = true;
    }
    public async Task<ResponseModel> DoVaultExtract()
    {

        // Requires Context.VaultWrapper from a successful DoVaultOpen; the derived folder is
        // stored on Context for DoVaultOpenExtractView to open afterwards.
        Context.ContentFolder = Context.GetContentFolder(Context.VaultWrapper.File);
        var extractResponse = await Context.VaultContentExtract(Context.VaultWrapper, Context.ContentFolder);
        if (extractResponse.IsError())
        {
            ShowError(extractResponse.Message);
            return extractResponse;
        }
        HomePage.ExtractedPanel.ContentFolderTextInput.Text = Context.ContentFolder;
        HomePage.ExtractedPanel.IsVisible = true;
        // Swaps the vault panel for the extracted panel directly rather than through HideAll.
        HomePage.VaultPanel.IsVisible = false;
        return Context.SuccessResponse();
    }

    public async Task DoVaultOpenExtractView(string vaultFile = null)
    {
        // Each step has already shown its own error, so a failure here just returns.
        var openResponse = await DoVaultOpen(vaultFile);
        if (openResponse.IsError())
        {
            return;
        }
        var extractResponse = await DoVaultExtract();
        if (extractResponse.IsError())
        {
            return;
        }

        Context.OpenFolder(Context.ContentFolder);
        // The message holds a %path% marker, and the folder is passed separately as the path.
        Done("Success", "Files have been extracted into this folder:%path%", Context.ContentFolder);
    }
    public async Task DoProcessCommandLine(string cmdArgument)
    {
        // An argument recognised as a close command yields a content folder to save back; anything
        // else is treated as a vault file path.
        if (Context.IsVaultCloseCommand(cmdArgument))
        {
            await DoVaultSaveAndClose(Context.GetContentFolderFromVaultCloseCommand(cmdArgument));
        }
        else
        {
            await DoVaultOpenExtractView(cmdArgument);
        }
    }

    public async Task DoVaultSaveAndClose(string contentFolder)
    {
        // The vault file name is derived before saving so it can be shown in the title and the
        // final message.
        var vaultFile = Context.GetVaultFileNameFromContentFolder(contentFolder);
        SetQrTitle("Saving files into:", vaultFile);

        var response = await Context.VaultContentSaveAndClose(contentFolder);
        if (response.IsSuccess())
        {
            Done("Success",
                "Files have been encrypted and saved back into %path% Content folder has been deleted",
                vaultFile);
        }
        else
        {
            ShowError(response.Message);
        }
    }

    public string GetFileCount(List<string> fileNames)
    {
        return GetFileCount(fileNames.Count);
    }

    public string GetFileCount(int fileCount)
    {
        // Only a count of exactly 1 is singular: 1 gives "1 file", while 0 gives "0 files" and 3
        // gives "3 files".
        return fileCount == 1 ? "1 file" : $"{fileCount} files";
    }
    public async Task DoVaultSaveNew()
    {

        var provider = HomePage.Window.StorageProvider;
        var options = new FilePickerSaveOptions
        {
            Title = "Select file name to save",
            SuggestedFileName = "new.vault",
            ShowOverwritePrompt = true,
            DefaultExtension = "vault"
        };
        // Use the async method directly
        var file = await provider.SaveFilePickerAsync(options);
        // A dismissed save dialog returns null and leaves the UI unchanged.
        if (file == null)
        {
            return;
        }
        var vaultPath = file.TryGetLocalPath();
        // TryGetLocalPath returns null for items without a local file path, and the save is then
        // skipped.
        if (vaultPath == null)
        {
            return;
        }

        SetQrTitle("Saving " + GetFileCount(Context.VaultHelper.Files.Count) + " into:", vaultPath);

        var response = await Context.VaultSaveNew(vaultPath);
        if (response.IsSuccess())
        {
            Done("Success", "Saved " + GetFileCount(Context.VaultHelper.Files.Count) + " into a new encrypted vault file:%path%", vaultPath);
        }
        else
        {
            ShowError(response.Message);
        }
    }


    /// <summary>
    /// Resets the QR title, hides every panel and fills the done panel; both buttons are shown
    /// unless the caller turns them off.
    /// </summary>
    public void Done(string title, string message, string path, bool buttonDone = true, bool buttonExit = true)
    {
        SetQrTitle("Scan with ZENVAFEN app", null);
        HomePage.HideAll();
        HomePage.DonePanel.TitleHeader.Title = title;
        HomePage.DonePanel.SetMessageAndPath(message, path);
        HomePage.DonePanel.SetButtonDoneVisible(buttonDone);
        HomePage.DonePanel.SetButtonExitVisible(buttonExit);
        HomePage.DonePanel.IsVisible = true;
    }
    public void DoneWithFatalError(string message)
    {
        // Hides the top menu and the Done button and passes no path, so only the Exit button is
        // offered.
        HomePage.TopMenu.IsVisible = false;
        Done("Fatal Error", message, null, false);
    }

    public bool DoCancelQrCodePolling()
    {
        return Context.CancelQrCodePolling();
    }

    public async Task DoVaultClose()
    {
        // The user picks a content folder, whose matching vault file is resolved inside
        // DoVaultSaveAndClose.
        var provider = HomePage.Window.StorageProvider;

        // Use the async method directly
        var result = await provider.OpenFolderPickerAsync(new FolderPickerOpenOptions
        {
            Title = "Select .content folder to save into its .vault file",
            AllowMultiple = false,
        });

        if (result.Count < 1)
        {
            // An empty result means the picker was cancelled, and nothing changes.
            return;
        }

        string contentFolder = result[0].TryGetLocalPath();
        await DoVaultSaveAndClose(contentFolder);
    }
}
