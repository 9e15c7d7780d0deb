/*
 * Entry point that configures App with platform detection, the Inter font and trace logging. It
 * then runs the classic desktop lifetime with the command-line arguments.
 */
using Avalonia;
using Avalonia.Media;
using Avalonia.Media.Fonts;
using Avalonia.Themes.Fluent;
using System;

namespace Zenvafen.App.Vault.Avalonia;

class Program
{
    [STAThread]
    public static void Main(string[] args) {
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args);
    }

    public static AppBuilder BuildAvaloniaApp()
        => AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .WithInterFont()
            .LogToTrace();
}
