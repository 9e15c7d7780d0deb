/*
 * Hosts the application's panels, exposes each one to outside code through read-only properties,
 * and forwards menu and load events to the App object, which holds the actual vault logic. Outside
 * code can switch views by calling HideAll and then making one panel visible, or check IsAllHidden
 * to see whether any content panel is showing.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.Media.Imaging;
using Avalonia.Media;
using Avalonia.Layout;

using Google.Protobuf;
using Zenvafen.App.Vault.Avalonia.Controls;

namespace Zenvafen.App.Vault.Avalonia;

public partial class MainWindow : ZenvafenScrollPage {
    /// <summary>
    /// Each property returns the panel field of the same name, which InitializeComponent sets from
    /// the window markup.
    /// </summary>
    public HomePanel HomePanel { get { return this.homePanel; } }
    public QrPanel QrPanel { get { return this.qrPanel; } }
    public NewVaultPanel NewVaultPanel { get { return this.newVaultPanel; } }
    public VaultPanel VaultPanel { get { return this.vaultPanel; } }
    public ExtractedPanel ExtractedPanel { get { return this.extractedPanel; } }
    public DonePanel DonePanel { get { return this.donePanel; } }
    
    public ProcessingPanel ProcessingPanel { get { return this.processingPanel; } }

    public MainWindow() : base() {
        // This must run before any panel property or visibility method is used, because it loads
        // the markup that creates the panels.
        InitializeComponent();
    }

    /************************************************
     * Visibility
     ***********************************************/
    public void HideAll() {
        // All seven panels are hidden here, including the processing panel.
        this.homePanel.IsVisible = false;
        this.qrPanel.IsVisible = false;
        this.newVaultPanel.IsVisible = false;
        this.vaultPanel.IsVisible = false;
        this.extractedPanel.IsVisible = false;
        this.donePanel.IsVisible = false;
        this.processingPanel.IsVisible = false;
    }

    /// <summary>
    /// Only six panels are checked: the processing panel is not consulted, so this returns true
    /// even while processing is visible.
    /// </summary>
    public bool IsAllHidden() {
        if(this.homePanel.IsVisible) return false;
        if(this.qrPanel.IsVisible) return false;
        if(this.newVaultPanel.IsVisible) return false;
        if(this.vaultPanel.IsVisible) return false;
        if(this.extractedPanel.IsVisible) return false;
        if(this.donePanel.IsVisible) return false;
        return true;
    }

    /************************************************
     * Menu Item Handling
     ***********************************************/
    private async void Menu_New_Vault_Clicked(object? sender, RoutedEventArgs e) {
        // The handler is async void, so the menu click returns at once and vault creation
        // continues on the UI dispatcher.
        await this.App.DoVaultNew();
    }

    private async void Menu_Open_Vault_Clicked(object? sender, RoutedEventArgs e) {
        await this.App.DoVaultOpen(null);
    }

    private async void Menu_Close_Vault_Clicked(object? sender, RoutedEventArgs e) {
        await this.App.DoVaultClose();
    }

    private async void Menu_Extract_Vault_Clicked(object? sender, RoutedEventArgs e) {
        await this.App.DoVaultOpenExtractView(null);
    }

    private void Menu_Goto_Main_Clicked(object? sender, RoutedEventArgs e) {
        this.App.DoHome();
    }

    private async void Menu_Exit_Clicked(object? sender, RoutedEventArgs e) {
        this.App.Shutdown();
    }

    private async void Menu_Help_About_Clicked(object? sender, RoutedEventArgs e) {
        // The launch task is not awaited, so the handler finishes before the URI is opened.
        this.Window.Launcher.LaunchUriAsync(new Uri("https://vault-product.example"));
    }

    /************************************************
     * Event Handling
     ***********************************************/
    private async void HomePage_Loaded(object? sender, RoutedEventArgs e) {
        // App initialization starts from the page's Loaded event rather than the constructor.
        await this.App.InitializeAsync();
    }

    private async void Menu_Test_ProgressDialog_Clicked(object? sender, RoutedEventArgs e) {
        // Both arguments are passed as null, which exercises the processing start path without a
        // real sender or event data.
        this.App.OnStartProcessing(null, null);
    }

    private async void Menu_Test_Clicked(object? sender, RoutedEventArgs e) {
        this.App.ShowProcessing();
    }
}
