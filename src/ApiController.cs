/*
 * Exposes admin HTTP endpoints under api/v1/am/api for creating, reading, listing, updating and
 * deleting API definitions. Each request goes to the injected handler, and the handler's result is
 * returned. Most actions are single pass-throughs. The connection and policy actions instead read
 * the stored API and copy it into an update model. They overwrite only the fields they own, then
 * send the whole model back through the general update. ApiConnectionModel is the request body for
 * the connection action.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using GALREVAN.APIGateway.Admin.BussinessLogic;
using GALREVAN.APIGateway.Admin.Infrastructure.Context.AM;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.Common;
using Microsoft.Extensions.Logging;
using GALREVAN.Framework.Common.Responses;
using Newtonsoft.Json;

namespace GALREVAN.APIGateway.Admin.Controllers
{
    /// <summary>
    /// With ApiController, bound input that fails validation, such as a non-Guid id, is answered
    /// with a 400 before any action body runs.
    /// </summary>
    [ApiController]
    [Route("api/v1/am/api")]
    public class ApiController : ApiControllerBase
    {
        /// <summary>
        /// Shared by every action: all persistence and business rules sit behind this interface,
        /// and the controller only binds input and relays results.
        /// </summary>
        private readonly IApiHandler _handler;
        public ApiController(IApiHandler handler, ILogger<ApiController> logger) : base(logger)
        {
            _handler = handler;
        }

        [HttpPost]
        [Route("")]
        public async Task<ActionResult<ApiModel>> CreateAsync([FromBody] ApiCreateModel request)
        {
            var data = await _handler.CreateAsync(request);
            // ActionResult<T> converts the handler's model implicitly, so it is returned as the
            // 200 response body.
            return data;
        }

        [HttpPut]
        [Route("{id}")]
        public async Task<ActionResult<ApiModel>> UpdateAsync([FromRoute] Guid id, [FromBody] ApiUpdateModel request)
        {
            var data = await _handler.UpdateAsync(id, request);
            return data;
        }
        [HttpPut]
        [Route("{id}/connection_config")]
        public async Task<ActionResult<ApiModel>> UpdateConnectionConfigAsync([FromRoute] Guid id, [FromBody] ApiConnectionModel request)
        {
            // Read-modify-write: the whole mapped model goes to UpdateAsync, so every field not
            // overwritten below keeps its stored value. The lookup passes false where the GET
            // action passes true.
            var data = await _handler.FindAsync(id, false);
            var updateModel = AutoMapperUtils.AutoMap<ApiModel, ApiUpdateModel>(data);
            updateModel.ServiceScheme = request.ServiceScheme;
            updateModel.ServiceHostAndPorts = request.ServiceHostAndPorts;
            // ServiceAuthorization is stored as a JSON string, so the typed request object is
            // serialized here; a null authorization is stored as null, so that the application's
            // authorization applies at deploy.
            updateModel.ServiceAuthorization = request.ServiceAuthorization == null ? null : JsonConvert.SerializeObject(request.ServiceAuthorization);

            // Goes through the same handler update as PUT {id}, so whatever that update applies
            // also applies to connection changes.
            var result = await _handler.UpdateAsync(id, updateModel);
            return result;
        }
        [HttpPut]
        [Route("{id}/policy_config/{policy_id}")]
        public async Task<ActionResult<ApiModel>> UpdatePolicyAsync([FromRoute] Guid id, [FromRoute] Guid policy_id)
        {
            var data = await _handler.FindAsync(id, false);
            var updateModel = AutoMapperUtils.AutoMap<ApiModel, ApiUpdateModel>(data);
            // Only the policy reference changes. The policy id comes from the route, so this PUT
            // takes no body.
            updateModel.PolicyId = policy_id;

            var result = await _handler.UpdateAsync(id, updateModel);
            return result;
        }
        [HttpPut]
        [Route("{id}/advanced_config")]
        public async Task<ActionResult<ApiAdvancedConfigModel>> UpdateAdvancedConfigAsync([FromRoute] Guid id, [FromBody] ApiAdvancedConfigModel request)
        {
            var data = await _handler.UpdateAdvancedConfigAsync(id, request);
            return data;
        }
        [HttpPut]
        [Route("{id}/document_config")]
        public async Task<ActionResult<ApiDocumentConfigModel>> UpdateDocumentConfigAsync([FromRoute] Guid id, [FromBody] ApiDocumentConfigModel request)
        {
            var data = await _handler.UpdateDocumentConfigAsync(id, request);
            return data;
        }

        [HttpGet]
        [Route("{id}")]
        public async Task<ActionResult<ApiModel>> FindAsync([FromRoute] Guid id)
        {
            var data = await _handler.FindAsync(id, true);
            return data;
        }

        [HttpGet]
        [Route("{id}/advanced_config")]
        public async Task<ActionResult<ApiAdvancedConfigModel>> FindAdvancedConfigAsync([FromRoute] Guid id)
        {
            var data = await _handler.FindAdvancedConfigAsync(id);
            return data;
        }

        [HttpGet]
        [Route("{id}/document_config")]
        public async Task<ActionResult<ApiDocumentConfigModel>> FindDocumentConfigAsync([FromRoute] Guid id)
        {
            var data = await _handler.FindDocumentConfigAsync(id);
            return data;
        }

        /// <summary>
        /// Literal segments such as list and extend rank above the {id} parameter in routing, so
        /// GET list reaches this action rather than FindAsync.
        /// </summary>
        [HttpGet]
        [Route("list")]
        public async Task<ActionResult<List<BaseApiModel>>> GetListAsync([FromQuery] ApiQueryModel query)
        {
            var data = await _handler.GetListAsync(query);
            return data;
        }
        [HttpGet]
        [Route("")]
        public async Task<ActionResult<Pagination<BaseApiModel>>> GetPageAsync([FromQuery] ApiQueryModel query)
        {
            // Takes the same query model as GetListAsync, but the result is wrapped in Pagination
            // instead of a plain list.
            var data = await _handler.GetPageAsync(query);
            return data;
        }

        [HttpGet]
        [Route("extend")]

        public async Task<ActionResult<Pagination<ExtendApiModel>>> GetPageExtendAsync([FromQuery] ApiQueryModel query)
        {
            // Takes the same query as GetPageAsync, but the page holds ExtendApiModel items
            // instead of BaseApiModel.
            var data = await _handler.GetPageExtendAsync(query);
            return data;
        }
        [HttpDelete]
        [Route("{id}")]
        public async Task<ActionResult<BaseApiModel>> DeleteAsync([FromRoute] Guid id)
        {
            var data = await _handler.DeleteAsync(id);
            return data;
        }
        [HttpDelete]
        [Route("")]
        public async Task<ActionResult<List<BaseApiModel>>> DeleteRangeAsync([FromQuery] List<Guid> listId)
        {
            // The ids bind from repeated query keys: for example, ?listId=a&listId=b gives a
            // two-item list.
            var data = await _handler.DeleteRangeAsync(listId);
            return data;
        }
    }
    /// <summary>
    /// Body for the connection action. The scheme and host/port strings are copied straight into
    /// the update model. The authorization arrives as a typed object and is serialized there.
    /// </summary>
    public class ApiConnectionModel
    {
        public string ServiceScheme { get; set; }
        public string ServiceHostAndPorts { get; set; }
        public ApiServiceAuthorizationModel ServiceAuthorization { get; set; }
    }
}
