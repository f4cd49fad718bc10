/*
 * Provides create, read, update and delete endpoints for policies under api/v1/am/policy, passing
 * each call to an injected IPolicyHandler and returning its result unchanged. Reads come in three
 * forms: one policy by id, an unpaged list, and a Pagination page. The list and the page are both
 * filtered by the same PolicyQueryModel bound from the query string. Deletes work on a single id
 * or on a list of ids.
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
    [Route("api/v1/am/policy")]
    public class PolicyController : ApiControllerBase
    {
        private readonly IPolicyHandler _handler;

        public PolicyController
        (
            IPolicyHandler handler,
            ILogger<PolicyController> logger
        )
            : base(logger)
        {
            _handler = handler;
        }

        [HttpPost]
        [Route("")]
        public async Task<ActionResult<PolicyModel>> CreateAsync([FromBody] PolicyCreateModel request)
        {
            return await _handler.CreateAsync(request);
        }

        [HttpPut]
        [Route("{id}")]
        public async Task<ActionResult<PolicyModel>> UpdateAsync([FromRoute] Guid id, [FromBody] PolicyModel request)
        {
            return await _handler.UpdateAsync(id, request);
        }

        [HttpGet]
        [Route("{id}")]
        public async Task<ActionResult<PolicyModel>> FindAsync([FromRoute] Guid id)
        {
            return await _handler.FindAsync(id);
        }

        [HttpGet]
        [Route("list")]
        public async Task<ActionResult<List<PolicyModel>>> GetListAsync([FromQuery] PolicyQueryModel query)
        {
            return await _handler.GetListAsync(query);
        }

        [HttpGet]
        [Route("")]
        public async Task<ActionResult<Pagination<PolicyModel>>> GetPageAsync([FromQuery] PolicyQueryModel query)
        {
            return await _handler.GetPageAsync(query);
        }

        [HttpDelete]
        [Route("{id}")]
        public async Task<ActionResult<PolicyModel>> DeleteAsync([FromRoute] Guid id)
        {
            return await _handler.DeleteAsync(id);
        }

        [HttpDelete]
        [Route("")]
        public async Task<ActionResult<List<PolicyModel>>> DeleteRangeAsync([FromQuery] List<Guid> listId)
        {
            return await _handler.DeleteRangeAsync(listId);
        }
    }
}
