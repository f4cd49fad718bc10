/*
 * Manages subscribers under api/v1/am/subcriber with the usual create, read, update, paged and
 * unpaged listing and delete actions, plus links from one subscriber to groups, applications and
 * APIs. Each action forwards its route, query or body values to an injected ISubscriberHandler and
 * returns what the handler gives back, so no checks or storage happen in this class. Application
 * and API links come in matching shapes: POST adds a link, GET lists what is linked, and DELETE
 * removes one link named in the query. Two further routes take no subscriber id and deal with
 * custom API registrations.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.APIGateway.Admin.BussinessLogic;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.Common.Responses;

namespace GALREVAN.APIGateway.Admin.Controllers
{
    [ApiController]
    [Route("api/v1/am/subcriber")]
    public class SubscriberController : ApiControllerBase
    {
        private readonly ISubscriberHandler _handler;

        public SubscriberController
        (
            ISubscriberHandler handler,
            ILogger<SubscriberController> logger
        )
            : base(logger)
        {
            _handler = handler;
        }

        [HttpPost]
        [Route("")]
        public async Task<ActionResult<SubscriberModel>> CreateAsync([FromBody] SubscriberCreateModel request)
        {
            return await _handler.CreateAsync(request);
        }

        [HttpPut]
        [Route("{id}")]
        public async Task<ActionResult<SubscriberModel>> UpdateAsync([FromRoute] Guid id, [FromBody] SubscriberModel request)
        {
            return await _handler.UpdateAsync(id, request);
        }

        [HttpGet]
        [Route("{id}")]
        public async Task<ActionResult<SubscriberModel>> FindAsync([FromRoute] Guid id)
        {
            return await _handler.FindAsync(id);
        }

        [HttpGet]
        [Route("list")]
        public async Task<ActionResult<List<SubscriberModel>>> GetListAsync([FromQuery] SubscriberQueryModel query)
        {
            return await _handler.GetListAsync(query);
        }

        [HttpGet]
        [Route("")]
        public async Task<ActionResult<Pagination<SubscriberModel>>> GetPageAsync([FromQuery] SubscriberQueryModel query)
        {
            return await _handler.GetPageAsync(query);
        }

        [HttpDelete]
        [Route("{id}")]
        public async Task<ActionResult<SubscriberModel>> DeleteAsync([FromRoute] Guid id)
        {
            return await _handler.DeleteAsync(id);
        }

        [HttpDelete]
        [Route("")]
        public async Task<ActionResult<List<SubscriberModel>>> DeleteRangeAsync([FromQuery] List<Guid> listId)
        {
            return await _handler.DeleteRangeAsync(listId);
        }

        [HttpPost]
        [Route("{id}/register_group")]
        public async Task<ActionResult<bool>> RegisterGroupAsync([FromRoute] Guid id, [FromBody] RegisterGroup request)
        {
            return await _handler.RegisterGroupAsync(id, request);
        }

        [HttpPost]
        [Route("{id}/register")]
        public async Task<ActionResult<bool>> RegisterApplicationAsync([FromRoute] Guid id, [FromBody] RegisterApplication request)
        {
            return await _handler.RegisterApplicationAsync(id, request);
        }

        [HttpGet]
        [Route("{id}/register")]
        public async Task<ActionResult<List<BaseApplicationModel>>> GetRegisteredApplicationAsync([FromRoute] Guid id)
        {
            return await _handler.GetRegisteredApplicationAsync(id);
        }

        [HttpDelete]
        [Route("{id}/register")]
        public async Task<ActionResult<bool>> UnRegisterApplicationAsync([FromRoute] Guid id, [FromQuery] Guid applicationId)
        {
            return await _handler.UnRegisterApplicationAsync(id, applicationId);
        }

        [HttpPost]
        [Route("{id}/register_api")]
        public async Task<ActionResult<bool>> RegisterApiAsync([FromRoute] Guid id, [FromBody] RegisterApi request)
        {
            return await _handler.RegisterApiAsync(id, request);
        }

        [HttpGet]
        [Route("{id}/register_api")]
        public async Task<ActionResult<List<BaseApiModel>>> GetRegisteredApiAsync([FromRoute] Guid id)
        {
            return await _handler.GetRegisteredApiAsync(id);
        }

        [HttpDelete]
        [Route("{id}/register_api")]
        public async Task<ActionResult<bool>> UnRegisterApiAsync([FromRoute] Guid id, [FromQuery] Guid apiId)
        {
            return await _handler.UnRegisterApiAsync(id, apiId);
        }

        [HttpPost]
        [Route("register_custom")]
        public async Task<ActionResult<RegisterApiCustom>> RegisterApiAsync([FromBody] RegisterApiCustom request)
        {
            return await _handler.RegisterCustomAsync(request);
        }
        
        [HttpGet]
        [Route("sync_register_custom")]
        public async Task<ActionResult<List<RegisterApiCustom>>> SyncRegisterCollection()
        {
            return await _handler.SyncRegisterCollection();
        }

    }
}
