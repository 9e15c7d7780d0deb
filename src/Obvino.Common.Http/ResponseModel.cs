/*
 * Holds a failure flag and an optional message; IsSuccess and IsError read the same flag.
 */
namespace Obvino.Common.Http;

public class ResponseModel
{
    public bool Failed { get; set; }

    public string? Message { get; set; }

    public bool IsSuccess() => !Failed;

    public bool IsError() => Failed;
}
