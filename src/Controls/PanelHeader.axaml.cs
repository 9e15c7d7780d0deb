/*
 * Header control showing a title and optional subtitle, held in styled properties. Assigning
 * Subtitle through its property setter also sets IsSubtitleVisible, and the constructor makes the
 * control its own DataContext.
 */
using Avalonia;
using Avalonia.Controls;

namespace Zenvafen.App.Vault.Avalonia.Controls;

public partial class PanelHeader : UserControl
{
 public static readonly StyledProperty<string> TitleProperty = 
 AvaloniaProperty.Register<PanelHeader, string>(nameof(Title), string.Empty);

 public static readonly StyledProperty<string> SubtitleProperty = 
  AvaloniaProperty.Register<PanelHeader, string>(nameof(Subtitle), string.Empty);

 public static readonly StyledProperty<bool> IsSubtitleVisibleProperty = 
  AvaloniaProperty.Register<PanelHeader, bool>(nameof(IsSubtitleVisible));

 public string Title { get => GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
 public string Subtitle
 {
 get => GetValue(SubtitleProperty);
 set
 {
  SetValue(SubtitleProperty, value);
  // Null, empty or whitespace-only text hides the subtitle, so " " gives false and "Draft" gives
  // true.
  IsSubtitleVisible = !string.IsNullOrWhiteSpace(value);
 }
 }
 public bool IsSubtitleVisible
 {
 get => GetValue(IsSubtitleVisibleProperty);
 set => SetValue(IsSubtitleVisibleProperty, value);
 }

 public PanelHeader()
 {
 InitializeComponent();
 // Lets the bindings in its markup resolve against its own properties.
 DataContext = this;
 }
}
