/*
 * Supplies its base panel with the list control from its markup, shows or hides the content panel
 * through IsExpanded, and hands the extract button to the app's vault extraction.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace Zenvafen.App.Vault.Avalonia.Controls;

public partial class VaultPanel : VaultPanelBase
{
    private bool _isExpanded;

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            _isExpanded = value;
            // Visibility is set on every assignment, so the panel and the flag stay in step.
            vaultContentPanel.IsVisible = value;
        }
    }

    public override ListBox VaultContentList => vaultContentList;

    public Control VaultContentPanel => vaultContentPanel;

    public VaultPanel()
    {
        this.InitializeComponent();
    }

    private async void Button_Extract_Clicked(object sender, RoutedEventArgs e)
    {
        await this.App!.DoVaultExtract();
    }
}
