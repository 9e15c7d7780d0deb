/*
 * Adds a typed payload to ResponseModel; Data stays null unless set.
 */
namespace Obvino.Common.Http;

public class HttpResponseModel<T> : ResponseModel
{
    public T? Data { get; set; }
}
