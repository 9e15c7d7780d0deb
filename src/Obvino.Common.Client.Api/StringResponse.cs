/*
 * Holds one text value for a response, starting empty rather than null.
 */
namespace Obvino.Common.Client.Api;

public class StringResponse
{
    public string Text { get; set; } = string.Empty;
}
