/*
 * A ZenvafenViewBase view that exposes its named titleHeader element and holds a public Path
 * string.
 */
using Avalonia;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Zenvafen.App.Vault.Avalonia.Controls;

public partial class ProcessingPanel : ZenvafenViewBase
{
 public string Path;

 public PanelHeader TitleHeader => titleHeader;

 public ProcessingPanel()
 {
 InitializeComponent();
 }
}
