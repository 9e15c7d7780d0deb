/*
 * Code-behind for a panel whose buttons act on Context.ContentFolder: one hands it to
 * Context.OpenFolder, the other awaits App.DoVaultSaveAndClose with the same folder.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using Zenvafen.App.Vault.Avalonia.Dialogs;

namespace Zenvafen.App.Vault.Avalonia.Controls;

public partial class ExtractedPanel : ZenvafenViewBase
{
    /// <summary>
    /// Gives outside code the text box named contentFolderTextInput in the markup.
    /// </summary>
    public TextBox ContentFolderTextInput => contentFolderTextInput;

    public ExtractedPanel()
    {
        this.InitializeComponent();
    }

    private void Button_Open_Content_Folder_Clicked(object? sender, RoutedEventArgs e)
    {
        Context.OpenFolder(Context.ContentFolder);
    }

    private async void Button_Save_Into_Vault_Clicked(object? sender, RoutedEventArgs e)
    {
        await App.DoVaultSaveAndClose(Context.ContentFolder);
    }
}
