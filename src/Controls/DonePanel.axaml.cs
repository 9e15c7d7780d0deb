/*
 * Shows a completion message where an optional path appears on its own line in the theme's main
 * text colour, with done, exit, copy and open actions. SetMessageAndPath stores the path that the
 * copy and open handlers read, and until it receives a non-empty path those handlers return early.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Documents;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia.Threading;
using Zenvafen.Client.Context;

namespace Zenvafen.App.Vault.Avalonia.Controls
{
    public partial class DonePanel : ZenvafenViewBase
    {
        public string? Path;

        public PanelHeader TitleHeader => titleHeader;

        public TextBlock MessageLabel => messageLabel;

        public DonePanel()
        {
            InitializeComponent();
        }

        public void SetButtonDoneVisible(bool visible)
        {
            buttonDone.IsVisible = visible;
            labelDone.IsVisible = visible;
        }

        public void SetButtonExitVisible(bool visible)
        {
            buttonExit.IsVisible = visible;
            labelExit.IsVisible = visible;
        }
        
        public void SetMessageAndPath(string message, string? path)
        {
            Path = path;

            // Without a path the text is set directly, and any %path% marker stays literal.
            if (string.IsNullOrEmpty(path))
            {
                MessageLabel.Text = message;
                return;
            }

            // Example: "Saved to %path% ok" splits into "Saved to " and " ok"; the loop adds the
            // first part, then the path because the next part is non-empty, then " ok".
            var parts = message.Split("%path%");

            MessageLabel.Inlines!.Clear();

            for (var i = 0; i < parts.Length; i++)
            {
                AddInline(parts[i], path);
                // For a message ending in %path% the last part is empty, so no path is added here;
                // that part's own AddInline call renders the path instead.
                if (i < parts.Length - 1 && parts[i + 1].Length > 0)
                {
                    AddInline(string.Empty, path);
                }
            }
        }

        private IBrush GetMainTextBrush()
        {
            var theme = Application.Current!.ActualThemeVariant;
            // A missing themed entry throws KeyNotFoundException rather than falling back to
            // another brush.
            if (Application.Current.Resources.ThemeDictionaries.TryGetValue(theme, out var dictObj) 
                && dictObj is ResourceDictionary dict 
                && dict.TryGetValue("MainTextBrush", out var obj) 
                && obj is IBrush brush)
            {
                return brush;
            }
            throw new KeyNotFoundException($"Themed resource 'MainTextBrush' for theme {theme} not found.");
        }

        private void AddInline(string text, string path)
        {
            // A line break goes before every inline after the first, which puts each part on its
            // own line.
            if (MessageLabel.Inlines!.Count > 0)
            {
                MessageLabel.Inlines.Add(new LineBreak());
            }

            // Empty text means the path is emitted, in a span coloured with the themed brush.
            if (string.IsNullOrEmpty(text))
            {
                MessageLabel.Inlines.Add(new Span{ Foreground = GetMainTextBrush(), Inlines = { new Run(path)} });
            }
            else
            {
                MessageLabel.Inlines.Add(new Run(text));
            }
        }

        void Button_Done_Clicked(object? sender, RoutedEventArgs e)
        {
            App.DoHome();
        }

        void Button_Exit_Clicked(object? sender, RoutedEventArgs e)
        {
            App.Shutdown();
        }

        private void OnCopyClicked(object? sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Path))
            {
                return;
            }

            // The asynchronous clipboard write is posted to the UI thread and is not awaited by
            // the handler.
            Dispatcher.UIThread.Post(async () => 
            {
                await Window.Clipboard!.SetTextAsync(Path);
            });
        }

        private void OnOpenClicked(object? sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(Path))
            {
                return;
            }

            Context.OpenFolder(Path);
        }
    }
}
