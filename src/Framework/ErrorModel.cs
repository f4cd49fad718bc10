/*
 * Error response body holding only the exception message.
 */
namespace GALREVAN.Framework.ApiUtils.Models;

public class ErrorModel
{
    public string Message { get; set; }
}
