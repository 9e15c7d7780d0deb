/*
 * Modal text prompt that shows the given title in its label, fixes its own size and centers itself
 * over its owner once loaded, then closes with the typed text on OK or with null on Cancel.
 * ShowDialog<string> in the page base receives that value.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Zenvafen.App.Vault.Avalonia.Dialogs;

public partial class InputDialog : Window
{
    /// <summary>
    /// Works only when the dialog has an owner, as ShowDialog sets; without one, CenterDialog fails
    /// on a null window.
    /// </summary>
    private Window ParentWindow => (Window)Owner!;

    public InputDialog(string title)
    {
        InitializeComponent();
        InputLabel.Text = title;
    }

    private void CenterDialog()
    {
        // Example: owner at X=100 and 800 wide with a 400-wide dialog gives x = 100 + (800 - 400)
        // / 2 = 300.
        double x = ParentWindow.Position.X + (ParentWindow.Bounds.Width - this.Width) / 2;
        double y = ParentWindow.Position.Y + (ParentWindow.Bounds.Height - this.Height) / 2;
        this.Position = new global::Avalonia.PixelPoint((int)x, (int)y);
    }

    private void LockSize()
    {
        // Setting min and max to the current size stops the user from resizing the dialog.
        this.MaxWidth = this.MinWidth = this.Width;
        this.MaxHeight = this.MinHeight = this.Height;
    }

    private async void Ok_Click(object sender, RoutedEventArgs e)
    {
        this.Close(InputBox.Text);
    }

    private async void Cancel_Click(object sender, RoutedEventArgs e)
    {
        this.Close(null);
    }

    private void Window_Loaded (object? sender, RoutedEventArgs e)
    {
        LockSize();
        CenterDialog();
    }
}
