/*
 * Reads and writes the admin's global configuration object at api/v1/am/global_config through the
 * injected IGlobalConfigHandler, returning the handler's result.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Threading.Tasks;
using GALREVAN.APIGateway.Admin.BussinessLogic;
using GALREVAN.APIGateway.Admin.Infrastructure;
using GALREVAN.Framework.ApiUtils.Controllers;

namespace GALREVAN.APIGateway.Admin.Controllers
{
    [ApiController]
    [Route("api/v1/am/global_config")]
    public class GlobalConfigController : ApiControllerBase
    {
        private readonly IGlobalConfigHandler _handler;

        public GlobalConfigController(IGlobalConfigHandler handler, ILogger<GlobalConfigController> logger) : base(logger)
        {
            _handler = handler;
        }


        [HttpGet]
        [Route("")]
        public async Task<ActionResult<AmGlobalConfig>> GetAsync()
        {
            var responseModel = await _handler.GetAsync();
            return responseModel;
        }
        /// <summary>
        /// The update uses POST with a full AmGlobalConfig body. It calls SetAsync with the whole
        /// object, and nothing in this action merges it field by field with the stored one.
        /// </summary>
        [HttpPost]
        [Route("")]
        public async Task<ActionResult<AmGlobalConfig>> UpdateAsync([FromBody] AmGlobalConfig request)
        {
            var responseModel = await _handler.SetAsync(request);

            return responseModel;
        }
    }
}
