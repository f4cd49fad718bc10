/*
 * Exposes the admin HTTP API for gateway applications under api/v1/am/application, and every
 * action hands its bound arguments to the injected IApplicationHandler and returns what it gives
 * back. The upload endpoints read the posted file as text and pass it on as SwaggerContent. The
 * upload-update, policy and connection endpoints follow a read-modify-write order: load the stored
 * application, map it to an update model, overwrite only the targeted fields, then send the whole
 * model to UpdateAsync. The three classes after the controller are the request shapes bound for
 * the upload and connection endpoints.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Ocelot.Configuration.File;
using GALREVAN.APIGateway.Admin.BussinessLogic;
using GALREVAN.APIGateway.Admin.Infrastructure.Context.AM;
using GALREVAN.Framework.ApiUtils.Controllers;
using GALREVAN.Framework.ApiUtils.Models;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Responses;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace GALREVAN.APIGateway.Admin.Controllers
{

    [ApiController]
    [Route("api/v1/am/application")]
    public class ApplicationController : ApiControllerBase
    {
        private readonly IApplicationHandler _handler;

        public ApplicationController(IApplicationHandler handler, ILogger<ApplicationController> logger) : base(logger)
        {
            _handler = handler;
        }

        [HttpPost]
        [Route("")]
        public async Task<ActionResult<AGApplicationModel>> CreateAsync([FromBody] ApplicationCreateModel request)
        {
            var responseModel = await _handler.CreateAsync(request);

            return responseModel;
        }

        [HttpPost]
        [Route("upload")]
        public async Task<ActionResult<AGApplicationModel>> CreateUploadAsync([FromForm] ApplicationUploadCreateModel formData)
        {
            // Reads the upload line by line. ReadLineAsync strips each line ending and AppendLine
            // adds Environment.NewLine back, so a file "a\r\nb" becomes "a", NewLine, "b",
            // NewLine. Line endings are therefore normalized to the server's, and a final one is
            // always added. An empty file makes Peek return -1 at once and yields an empty string.
            var result = new StringBuilder();

            using (var reader = new StreamReader(formData.File.OpenReadStream()))
            {
                while (reader.Peek() >= 0)
                    result.AppendLine(await reader.ReadLineAsync());
            }

            string content = result.ToString();

            // SwaggerContent is set after the mapping because the form model carries the file
            // itself, not its text.
            var request = AutoMapperUtils.AutoMap<ApplicationUploadCreateModel, ApplicationCreateModel>(formData);
            request.SwaggerContent = content;
            var responseModel = await _handler.CreateAsync(request);

            return responseModel;
        }

        [HttpPut]
        [Route("{id}/upload")]
        public async Task<ActionResult<AGApplicationModel>> UpdateUploadAsync([FromRoute] Guid id, [FromForm] ApplicationUploadUpdateModel formData)
        {
            // Uses the same line-by-line read as CreateUploadAsync, with the same line-ending
            // normalization.
            var result = new StringBuilder();

            using (var reader = new StreamReader(formData.File.OpenReadStream()))
            {
                while (reader.Peek() >= 0)
                    result.AppendLine(await reader.ReadLineAsync());
            }
            string content = result.ToString();

            // The stored application is loaded and mapped first, so the update keeps its current
            // values and only SwaggerContent changes. An update model built from the form alone
            // would carry default values for every other field.
            var cur = await _handler.FindAsync(id, false);
            var request = AutoMapperUtils.AutoMap<AGApplicationModel, ApplicationUpdateModel>(cur);
            request.SwaggerContent = content;
            var responseModel = await _handler.UpdateAsync(id, request);

            return responseModel;
        }

        [HttpPut]
        [Route("{id}")]
        public async Task<ActionResult<AGApplicationModel>> UpdateAsync([FromRoute] Guid id, [FromBody] ApplicationUpdateModel request)
        {
            var responseModel = await _handler.UpdateAsync(id, request);

            return responseModel;
        }

        [HttpPut]
        [Route("{id}/policy_config/{policy_id}")]
        public async Task<ActionResult<AGApplicationModel>> UpdatePolicyAsync([FromRoute] Guid id, [FromRoute] Guid policy_id)
        {
            // Uses the same load, map and overwrite order as the upload update, replacing only
            // PolicyId with the route value.
            var cur = await _handler.FindAsync(id, false);
            var request = AutoMapperUtils.AutoMap<AGApplicationModel, ApplicationUpdateModel>(cur);
            request.PolicyId = policy_id;
            var responseModel = await _handler.UpdateAsync(id, request);

            return responseModel;
        }

        [HttpPut]
        [Route("{id}/connection_config")]
        public async Task<ActionResult<AGApplicationModel>> UpdateConnectionAsync([FromRoute] Guid id, [FromBody] ApplicationConnectionModel request)
        {
            // ServiceScheme and ServiceHostAndPorts are copied exactly as sent, so a null in the
            // body overwrites the stored value with null.
            var cur = await _handler.FindAsync(id, false);
            var updateModel = AutoMapperUtils.AutoMap<AGApplicationModel, ApplicationUpdateModel>(cur);
            updateModel.ServiceScheme = request.ServiceScheme;
            updateModel.ServiceHostAndPorts = request.ServiceHostAndPorts;
            // The authorization object is kept on the update model as a JSON string. A null object
            // clears the stored value rather than keeping it.
            if (request.ServiceAuthorization != null)
            {
                updateModel.ServiceAuthorization = JsonConvert.SerializeObject(request.ServiceAuthorization);
            }
            else
            {
                updateModel.ServiceAuthorization = null;
            }
            var responseModel = await _handler.UpdateAsync(id, updateModel);
            return responseModel;
        }

        [HttpPut]
        [Route("{id}/advanced_config")]
        public async Task<ActionResult<AGApplicationModel>> UpdateAdvancedAsync([FromRoute] Guid id, [FromBody] ApiAdvancedConfigModel request)
        {
            // No read-modify-write happens here; the id and body go straight to a dedicated
            // handler method, as for document_config below.
            var responseModel = await _handler.UpdateAdvancedConfigAsync(id, request);

            return responseModel;
        }

        [HttpPut]
        [Route("{id}/document_config")]
        public async Task<ActionResult<AGApplicationModel>> UpdateDocumentConfigAsync([FromRoute] Guid id, [FromBody] DocumentConfigModel request)
        {
            var responseModel = await _handler.UpdateDocumentConfigAsync(id, request);

            return responseModel;
        }

        [HttpGet]
        [Route("{id}")]
        public async Task<ActionResult<AGApplicationModel>> FindAsync([FromRoute] Guid id)
        {
            // The read endpoint passes true to FindAsync, while the update endpoints above pass
            // false.
            var responseModel = await _handler.FindAsync(id, true);

            return responseModel;
        }

        [HttpGet]
        [Route("{id}/advanced_config")]
        public async Task<ActionResult<ApiAdvancedConfigModel>> FindAdvancedConfigAsync([FromRoute] Guid id)
        {
            var responseModel = await _handler.FindAdvancedConfigAsync(id);

            return responseModel;
        }

        [HttpGet]
        [Route("{id}/document_config")]
        public async Task<ActionResult<DocumentConfigModel>> FindDocumentConfigAsync([FromRoute] Guid id)
        {
            var responseModel = await _handler.FindDocumentConfigAsync(id);

            return responseModel;
        }

        /// <summary>
        /// In ASP.NET Core routing the literal "list" segment takes precedence over "{id}", so GET
        /// list never reaches FindAsync.
        /// </summary>
        [HttpGet]
        [Route("list")]
        public async Task<ActionResult<List<BaseApplicationModel>>> GetListAsync([FromQuery] ApplicationQueryModel query)
        {
            var responseModel = await _handler.GetListAsync(query);

            return responseModel;
        }

        [HttpGet]
        [Route("")]
        public async Task<ActionResult<Pagination<BaseApplicationModel>>> GetPageAsync([FromQuery] ApplicationQueryModel query)
        {
            var responseModel = await _handler.GetPageAsync(query);

            return responseModel;
        }

        [HttpDelete]
        [Route("{id}")]
        public async Task<ActionResult<BaseApplicationModel>> DeleteAsync([FromRoute] Guid id)
        {
            var responseModel = await _handler.DeleteAsync(id);

            return responseModel;
        }

        /// <summary>
        /// listId binds from repeated query keys, so ?listId=a&amp;listId=b gives two ids.
        /// </summary>
        [HttpDelete]
        [Route("")]
        public async Task<ActionResult<List<BaseApplicationModel>>> DeleteRangeAsync([FromQuery] List<Guid> listId)
        {
            var responseModel = await _handler.DeleteRangeAsync(listId);

            return responseModel;
        }

        [HttpPost]
        [Route("{id}/deploy")]
        public async Task<ActionResult<bool>> DeployAsync([FromRoute] Guid id)
        {
            var responseModel = await _handler.DeployAsync(id);

            return responseModel;
        }

        [HttpPost]
        [Route("all/deploy")]
        public async Task<ActionResult<FileConfiguration>> DeployConfigAsync()
        {
            var responseModel = await _handler.DeployConfigAsync();

            return responseModel;
        }

        [HttpPost]
        [Route("all/apply")]
        public async Task<ActionResult<bool>> ApplyConfigAsync([FromBody] FileConfiguration finalConfig)
        {
            var responseModel = await _handler.ApplyConfigAsync(finalConfig);

            return responseModel;
        }

        /// <summary>
        /// Overloads the apply action on a separate route and adds a gatewayUri read from the query
        /// string.
        /// </summary>
        [HttpPost]
        [Route("all/apply_item")]
        public async Task<ActionResult<bool>> ApplyConfigAsync([FromBody] FileConfiguration finalConfig, [FromQuery] string gatewayUri)
        {
            var responseModel = await _handler.ApplyConfigAsync(finalConfig, gatewayUri);

            return responseModel;
        }

        [HttpGet]
        [Route("all/apply_process")]
        public async Task<ActionResult<string>> GetApplyConfigProcessAsync()
        {
            var responseModel = await _handler.GetApplyConfigProcessAsync();

            return responseModel;
        }

        /// <summary>
        /// id has no binding attribute and is not in the route, so it binds from the query string,
        /// as in export/openapi?id=... Content sends the handler's string unchanged with a JSON
        /// content type instead of serializing it as a quoted string.
        /// </summary>
        [HttpGet]
        [Route("export/openapi")]
        public async Task<IActionResult> ExportOpenApiAsync(Guid id)
        {
            string content = await _handler.ExportOpenApiAsync(id);
            return Content(content, "application/json");
        }

        /// <summary>
        /// Binds id from the query the same way as the OpenAPI export and also returns the raw
        /// string as JSON.
        /// </summary>
        [HttpGet]
        [Route("export/swagger")]
        public async Task<IActionResult> ExportSwaggerAsync(Guid id)
        {
            string content = await _handler.ExportSwaggerAsync(id);
            return Content(content, "application/json");
        }
    }

    /// <summary>
    /// Members marked Required are checked by [ApiController] model validation, which answers 400
    /// before the action runs if any of them is missing.
    /// </summary>
    public class ApplicationUploadCreateModel
    {
        [Required]
        public IFormFile File { get; set; }
        [Required]
        public string Name { get; set; }
        [Required]
        public string BasePath { get; set; }

        public string Description { get; set; }
        // Custom fields
        public string TRANGTHAIDANGKY { get; set; }
        public string MetadataContent { get; set; }
        public string Region { get; set; }
        public string Type { get; set; }

    }

    /// <summary>
    /// Holds only the file; all other fields of an upload update come from the stored application.
    /// </summary>
    public class ApplicationUploadUpdateModel
    {
        [Required]
        public IFormFile File { get; set; }
    }

    /// <summary>
    /// Body of connection_config. ServiceAuthorization arrives as an object, and
    /// UpdateConnectionAsync serializes it to JSON.
    /// </summary>
    public class ApplicationConnectionModel
    {
        public string ServiceScheme { get; set; }
        public string ServiceHostAndPorts { get; set; }
        public ApiServiceAuthorizationModel ServiceAuthorization { get; set; }
    }
}
