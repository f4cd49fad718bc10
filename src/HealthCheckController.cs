/*
 * Answers GET health/check with a fixed text message and a 200 status, so callers can see the
 * admin gateway is serving requests.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.Framework.ApiUtils.Controllers;

namespace GALREVAN.APIGateway.Admin.Controllers
{
    [ApiController]
    [Route("health")]
    public class HealthCheckController : Controller
    {
        [HttpGet("check")]
        public IActionResult IsAlive()
        {
            return Ok("Hello, I'm gateway admin.");
        }
    }
}
