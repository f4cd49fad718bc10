/*
 * Exposes token records under api/am/token with create, update, find, list, page and delete
 * actions, plus a generate action for a given id. Each action passes its inputs to an injected
 * ITokenHandler and returns the handler's result, so the controller holds no logic or state beyond
 * that reference. Unlike the policy and subscriber routes, this prefix has no v1 segment.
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
    [Route("api/am/token")]
    public class TokenController : ApiControllerBase
    {
        private readonly ITokenHandler _handler;

        public TokenController
        (
            ITokenHandler handler,
            ILogger<TokenController> logger
        )
            : base(logger)
        {
            _handler = handler;
        }

        [HttpPost]
        [Route("")]
        public async Task<ActionResult<TokenModel>> CreateAsync([FromBody] TokenCreateModel request)
        {
            return await _handler.CreateAsync(request);
        }

        [HttpPut]
        [Route("{id}")]
        public async Task<ActionResult<TokenModel>> UpdateAsync([FromRoute] Guid id, [FromBody] TokenModel request)
        {
            return await _handler.UpdateAsync(id, request);
        }

        [HttpGet]
        [Route("{id}")]
        public async Task<ActionResult<TokenModel>> FindAsync([FromRoute] Guid id)
        {
            return await _handler.FindAsync(id);
        }

        [HttpGet]
        [Route("list")]
        public async Task<ActionResult<List<TokenModel>>> GetListAsync([FromQuery] TokenQueryModel query)
        {
            return await _handler.GetListAsync(query);
        }

        [HttpGet]
        [Route("")]
        public async Task<ActionResult<Pagination<TokenModel>>> GetPageAsync([FromQuery] TokenQueryModel query)
        {
            return await _handler.GetPageAsync(query);
        }

        [HttpDelete]
        [Route("{id}")]
        public async Task<ActionResult<TokenModel>> DeleteAsync([FromRoute] Guid id)
        {
            return await _handler.DeleteAsync(id);
        }

        [HttpDelete]
        [Route("")]
        public async Task<ActionResult<List<TokenModel>>> DeleteRangeAsync([FromQuery] List<Guid> listId)
        {
            return await _handler.DeleteRangeAsync(listId);
        }

        [HttpPost]
        [Route("{id}/generate")]
        public async Task<ActionResult<TokenModel>> GenerateTokenAsync([FromRoute] Guid id)
        {
            return await _handler.GenerateTokenAsync(id);
        }

    }
}
