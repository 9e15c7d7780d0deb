using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using MsBox.Avalonia;
using Zenvafen.App.Vault.Client;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Zenvafen.App.Vault.Avalonia.Controls;

/// <summary>
/// Provides a standardized base class for content views that offer common input and UI utilities.
/// </summary>
public class ZenvafenViewBase : UserControl
{
	/// <summary>
	/// Gets the application in the global context
	/// </summary>
	public new App App => (App)Application.Current;

	/// <summary>
	/// Gets the application context
	/// </summary>
	public VaultContext Context => App.Context;

	/// <summary>
	/// Gets the parent window if the current window is nested.
	/// </summary>
    public Window? Window => TopLevel.GetTopLevel(this) as Window;

    /// <summary>
    /// Calls to this method, including their arguments, are compiled out unless DEBUG is defined.
    /// </summary>
    [Conditional ("DEBUG")]
    public void LogDebug(string message)
    {
    }

    public bool IsDebug => false;

    public void Trim(TextBox textEdit)
    {
        // A null Text becomes an empty string.
        textEdit.Text = textEdit.Text?.Trim() ?? string.Empty;
    }


    public void ShowError(string message) {
    	// Marshals to the UI thread so it can be called from any thread, without waiting for
    	// dismissal.
    	Dispatcher.UIThread.InvokeAsync (async () => {
			await DisplayAlert (
				title: "ERROR",
				message: message,
				buttonText: "OK");
		});
    }

    private async Task DisplayAlert(string title, string message, string buttonText)
    {
        var box = MessageBoxManager.GetMessageBoxStandard(
            title: title,
            message,
            windowStartupLocation: WindowStartupLocation.CenterOwner);

        // The owner is the window hosting this view. It is null until the view is attached to a
        // Window.
        await box.ShowWindowDialogAsync(Window);
    }
}
