/*
 * Declares the window and input operations that client logic calls on the UI. These cover QR code,
 * message and error windows, descriptions and free-text prompts.
 */
using System;
using System.Threading.Tasks;
using Obvino.Common.Client.Api;
using Obvino.Common.Http;

namespace Obvino.Common.Client.UI;

public interface IUserInteraction
{
    void ShowUsernameWindow(Action<string> continueWithUsername);

    void ShowQrCodeWindow(string sessionId, string qrString);

    Task ShowQrCodeWindowAsync(string sessionId, string qrString);

    void HideQrCodeWindow(string sessionId);

    void ShowMessageWindow(string title);

    void ShowMessage(string message);

    void ShowError(string message);

    /// <summary>
    /// CommonContext reads Message when the answer failed and Data.Text when it succeeded, so a
    /// successful answer is expected to carry Data.
    /// </summary>
    Task<HttpResponseModel<StringResponse>> GetUserInputAsync(string inputContext);

    void HideMessageWindow();

    void SetDescription(string title, string subtitle);

    void SetTunnelServiceUri(string tunnelServiceUri);
}
