/*
 * Page window whose StatusText property reads and writes the text of the lblStatus label.
 */
using Avalonia.Controls;

namespace Zenvafen.App.Vault.Avalonia;

public partial class ZenvafenScrollPage : ZenvafenPageBase
{
    public ZenvafenScrollPage()
    {
        InitializeComponent();
    }

    public string StatusText
    {
        get => lblStatus.Text;
        set => lblStatus.Text = value;
    }
}
