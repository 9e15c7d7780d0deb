using System;
using System.Diagnostics;
using System.Threading.Tasks;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Threading;
using MsBox.Avalonia;
using Zenvafen.App.Vault.Avalonia.Dialogs;
using Zenvafen.App.Vault.Client;

namespace Zenvafen.App.Vault.Avalonia;

/// <summary>
/// Provides a standardized base class for page windows that offer common input and UI utilities.
/// </summary>
public class ZenvafenPageBase : Window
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
	/// Gets the application version.
	/// </summary>
	public string AppVersion => "v1";

    /// <summary>
    /// Calls to this method, including their argument expressions, are compiled out unless DEBUG is
    /// defined.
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

    public async Task<string?> ShowInput(string title)
    {
        var prompt = new InputDialog(title);
        // Passing this as owner lets InputDialog centre itself on it. The result is null on
        // cancel.
        return await prompt.ShowDialog<string>(this);
    }


    public void ShowError(string message) {
    	// Marshals to the UI thread so it can be called from any thread. The caller does not wait
    	// for the alert to close.
    	Dispatcher.UIThread.InvokeAsync (async () => {
			await DisplayAlert (
				title: "ERROR",
				message: message,
				buttonText: "OK");
		});
    }

    public async Task DisplayAlert(string title, string message, string buttonText)
    {
        // CenterOwner depends on the owner window passed to ShowWindowDialogAsync.
        var box = MessageBoxManager.GetMessageBoxStandard(
            title: title,
            message,
            windowStartupLocation: WindowStartupLocation.CenterOwner);

        await box.ShowWindowDialogAsync(this);
    }
}
