// Stand-in for the MessageBox.Avalonia package, which is not served here:
// a small real window with the text and an OK button.
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;

namespace MsBox.Avalonia;

public static class MessageBoxManager
{
    public static MessageBoxStandard GetMessageBoxStandard(string title, string text,
        WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterScreen)
    {
        return new MessageBoxStandard(title, text, windowStartupLocation);
    }
}

public class MessageBoxStandard
{
    private readonly Window window;

    public MessageBoxStandard(string title, string text, WindowStartupLocation windowStartupLocation)
    {
        var ok = new Button { Content = "OK", HorizontalAlignment = HorizontalAlignment.Center };
        window = new Window
        {
            Title = title,
            Width = 400,
            SizeToContent = SizeToContent.Height,
            CanResize = false,
            WindowStartupLocation = windowStartupLocation,
            Content = new StackPanel
            {
                Margin = new global::Avalonia.Thickness(15),
                Spacing = 15,
                Children = { new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap }, ok }
            }
        };
        ok.Click += (_, _) => window.Close();
    }

    /// <summary>
    /// Gives a plain Task with no result, unlike MessageBox.Avalonia, whose dialog task answers the
    /// pressed button.
    /// </summary>
    public Task ShowWindowDialogAsync(Window? owner)
    {
        return window.ShowDialog(owner!);
    }
}
