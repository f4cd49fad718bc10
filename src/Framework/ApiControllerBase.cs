/*
 * Base controller that turns two exception kinds thrown by an action into JSON errors carrying the
 * message, and logs each as a warning. KeyNotFoundException gives 404, and ArgumentException,
 * including subclasses such as ArgumentNullException, gives 400. Any other exception is left to
 * the rest of the pipeline.
 */
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.ApiUtils.Models;

namespace GALREVAN.Framework.ApiUtils.Controllers;

public abstract class ApiControllerBase : Controller
{
    protected readonly ILogger _logger;

    protected ApiControllerBase(ILogger logger)
    {
        _logger = logger;
    }

    public override void OnActionExecuted(ActionExecutedContext context)
    {
        var exception = context.Exception;
        if (exception is KeyNotFoundException or ArgumentException)
        {
            _logger.LogWarning(exception, "{Message}", exception.Message);
            var error = new ErrorModel { Message = exception.Message };
            context.Result = exception is KeyNotFoundException ? NotFound(error) : BadRequest(error);
            // Without this flag, MVC would ignore the new Result and rethrow the exception.
            context.ExceptionHandled = true;
        }
        base.OnActionExecuted(context);
    }
}
