/*
 * Exposes the admin HTTP API for categories under api/v1/am/category. Each action forwards its
 * bound route, query or body arguments to the injected ICategoryHandler and returns the result.
 * Besides create, update, find, list, page and delete, it offers a tree query and the registration
 * of applications under a category.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using GALREVAN.APIGateway.Admin.BussinessLogic;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.Common.Responses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace GALREVAN.APIGateway.Admin.Controllers
{
    [ApiController]
    [Route("api/v1/am/category")]
    public class CategoryController : ApiControllerBase
    {
        private readonly ICategoryHandler _handler;

        public CategoryController(ICategoryHandler handler, ILogger<CategoryController> logger) : base(logger)
        {
            _handler = handler;
        }

        [HttpPost]
        [Route("")]
        public async Task<ActionResult<CategoryModel>> CreateAsync([FromBody] CategoryCreateModel request)
        {
            var responseModel = await _handler.CreateAsync(request);

            return responseModel;
        }

        [HttpPut]
        [Route("{id}")]
        public async Task<ActionResult<CategoryModel>> UpdateAsync([FromRoute] Guid id, [FromBody] CategoryUpdateModel request)
        {
            var responseModel = await _handler.UpdateAsync(id, request);

            return responseModel;
        }

        [HttpGet]
        [Route("{id}")]
        public async Task<ActionResult<CategoryModel>> FindAsync([FromRoute] Guid id)
        {
            var responseModel = await _handler.FindAsync(id);

            return responseModel;
        }

        /// <summary>
        /// The literal "list" segment outranks "{id}" in routing, so this route is never taken for
        /// FindAsync.
        /// </summary>
        [HttpGet]
        [Route("list")]
        public async Task<ActionResult<List<CategoryModel>>> GetListAsync([FromQuery] CategoryQueryModel query)
        {
            var responseModel = await _handler.GetListAsync(query);

            return responseModel;
        }

        [HttpGet]
        [Route("")]
        public async Task<ActionResult<Pagination<CategoryModel>>> GetPageAsync([FromQuery] CategoryQueryModel query)
        {
            var responseModel = await _handler.GetPageAsync(query);

            return responseModel;
        }

        [HttpDelete]
        [Route("{id}")]
        public async Task<ActionResult<CategoryModel>> DeleteAsync([FromRoute] Guid id)
        {
            var responseModel = await _handler.DeleteAsync(id);

            return responseModel;
        }

        /// <summary>
        /// listId binds from repeated query keys, so ?listId=a&amp;listId=b deletes two categories
        /// in one call.
        /// </summary>
        [HttpDelete]
        [Route("")]
        public async Task<ActionResult<List<CategoryModel>>> DeleteRangeAsync([FromQuery] List<Guid> listId)
        {
            var responseModel = await _handler.DeleteRangeAsync(listId);

            return responseModel;
        }

        /// <summary>
        /// Takes the same query model as list and page but sends it to GetTreeAsync.
        /// </summary>
        [HttpGet]
        [Route("tree")]
        public async Task<ActionResult<List<CategoryModel>>> GetTreeAsync([FromQuery] CategoryQueryModel request)
        {
            var responseModel = await _handler.GetTreeAsync(request);

            return responseModel;
        }

        /// <summary>
        /// The category id comes from the route and the application ids from repeated
        /// applicationIds query keys, so the request needs no body.
        /// </summary>
        [HttpPost]
        [Route("{id}/register")]
        public async Task<ActionResult<bool>> RegisterApplicationAsync([FromRoute] Guid id, [FromQuery] List<Guid> applicationIds)
        {
            var responseModel = await _handler.RegisterApplicationAsync(id, applicationIds);

            return responseModel;
        }
    }
}
