/*
 * Builds success and error response models and obtains a vault key through a tunnel-service
 * pairing flow. RequestKeyAsync shows a QR code and polls the session URI until an answer arrives.
 * It then hides the QR window, checks the pairing code the user types against the answer's code,
 * and decodes the base64 key. The polling field is shared with CancelQrCodePolling, which can end
 * a running poll. The HttpClient is static and shared by every instance.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using Obvino.Common.Client.Api;
using Obvino.Common.Client.UI;
using Obvino.Common.Http;

namespace Zenvafen.Client.Context;

public class CommonContext
{
    private static readonly HttpClient Http = new HttpClient();

    private readonly string tunnelServiceUri;

    private readonly IUserInteraction ui;

    /// <summary>
    /// Set only while RequestKeyAsync is polling and reset to null in its finally block.
    /// </summary>
    private CancellationTokenSource? polling;

    public CommonContext(string tunnelServiceUri, IUserInteraction ui)
    {
        this.tunnelServiceUri = tunnelServiceUri;
        this.ui = ui;
    }

    public static HttpResponseModel<StringResponse> ErrorStringResponse(string message)
    {
        return ErrorResponse<StringResponse>(message);
    }

    public static HttpResponseModel<StringResponse> SuccessStringResponse(string text)
    {
        return new HttpResponseModel<StringResponse> { Data = new StringResponse { Text = text } };
    }

    protected static HttpResponseModel<T> ErrorResponse<T>(string message)
    {
        return new HttpResponseModel<T> { Failed = true, Message = message };
    }

    /// <summary>
    /// This non-generic instance overload gives a plain ResponseModel; the static generic one is
    /// chosen only with a type argument.
    /// </summary>
    public ResponseModel ErrorResponse(string message)
    {
        return new ResponseModel { Failed = true, Message = message };
    }

    public ResponseModel SuccessResponse()
    {
        return new ResponseModel();
    }

    /// <summary>
    /// Shows the QR code for the vault, waits for the ZENVAFEN app to answer through the tunnel service,
    /// then asks the user for the Pairing Code that the app shows. Answers the vault key.
    /// </summary>
    protected async Task<HttpResponseModel<byte[]>> RequestKeyAsync(Guid vaultId)
    {
        // The "N" format yields 32 hex digits with no hyphens, so the id fits a URI path segment.
        var sessionId = Guid.NewGuid().ToString("N");
        var sessionUri = $"{tunnelServiceUri}/sessions/{sessionId}";
        await ui.ShowQrCodeWindowAsync(sessionId, $"{sessionUri}?vault={vaultId:N}");

        polling = new CancellationTokenSource();
        KeyAnswer? answer = null;
        try
        {
            while (answer == null)
            {
                using var response = await Http.GetAsync(sessionUri, polling.Token);
                // Any non-2xx status throws HttpRequestException, which is caught below. A 204 is
                // a success code and falls through to the next check.
                response.EnsureSuccessStatusCode();
                // 204 means the app has not answered yet, so the loop waits 500 ms and polls
                // again.
                if (response.StatusCode == HttpStatusCode.NoContent)
                {
                    await Task.Delay(500, polling.Token);
                    continue;
                }
                // A JSON body of null deserializes to null and keeps the loop polling.
                answer = await response.Content.ReadFromJsonAsync<KeyAnswer>(polling.Token);
            }
        }
        catch (OperationCanceledException)
        {
            // Reached when CancelQrCodePolling cancels the token during a request, a read or the
            // delay.
            return ErrorResponse<byte[]>("Cancelled by user");
        }
        catch (HttpRequestException e)
        {
            return ErrorResponse<byte[]>($"Could not reach the tunnel service {tunnelServiceUri}: {e.Message}");
        }
        finally
        {
            // Runs on every exit, so cancelling afterwards returns false. The QR window is also
            // closed before the pairing code is asked for.
            polling = null;
            ui.HideQrCodeWindow(sessionId);
        }

        var input = await ui.GetUserInputAsync("pairing-code");
        if (input.IsError())
        {
            return ErrorResponse<byte[]>(input.Message!);
        }
        // The trimmed input must match exactly and case-sensitively; " 4821 " matches "4821".
        if (input.Data!.Text.Trim() != answer.PairingCode)
        {
            return ErrorResponse<byte[]>(
                "Could not pair with your ZENVAFEN app b/c the Pairing Code is wrong! Please try again!");
        }
        // Convert.FromBase64String throws FormatException if the key is not valid base64.
        return new HttpResponseModel<byte[]> { Data = Convert.FromBase64String(answer.Key) };
    }

    /// <summary>
    /// Gives true only while a poll is running. The cancel makes the pending await throw, and
    /// RequestKeyAsync then answers "Cancelled by user".
    /// </summary>
    public bool CancelQrCodePolling()
    {
        if (polling == null)
        {
            return false;
        }
        polling.Cancel();
        return true;
    }

    /// <summary>
    /// ReadFromJsonAsync uses web defaults, so the JSON names key and pairingCode match
    /// case-insensitively.
    /// </summary>
    private record KeyAnswer(string Key, string PairingCode);
}
