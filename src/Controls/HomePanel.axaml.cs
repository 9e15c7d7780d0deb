/*
 * Code-behind for a panel whose three buttons each await one App call: opening a vault, opening
 * one in the extract view, or creating a new vault.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;

namespace Zenvafen.App.Vault.Avalonia.Controls;

public partial class HomePanel : ZenvafenViewBase
{
    public HomePanel()
    {
        this.InitializeComponent();
    }

    private async void Button_Open_Clicked(object? sender, RoutedEventArgs e)
    {
        // Null is passed, so no vault is named here and DoVaultOpen decides how to proceed.
        await this.App.DoVaultOpen(null);
    }

    private async void Button_Extract_Clicked(object? sender, RoutedEventArgs e)
    {
        await this.App.DoVaultOpenExtractView(null);
    }

    private async void Button_New_Clicked(object? sender, RoutedEventArgs e)
    {
        await this.App.DoVaultNew();
    }
}
