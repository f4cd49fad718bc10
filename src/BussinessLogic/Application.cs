using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Ocelot.Configuration.File;
using GALREVAN.Framework.Common;

namespace GALREVAN.APIGateway.Admin.BussinessLogic
{
    public class ApplicationUpdateModel
    {
        [Required]
        public string Name { get; set; }
        [Required]
        public string BasePath { get; set; }
        public string Description { get; set; }
        public string SwaggerContent { get; set; }
        public string TRANGTHAIDANGKY { get; set; }
        public string MetadataContent { get; set; }
        public string Region { get; set; }
        public string Type { get; set; }
        public string ServiceScheme { get; set; }
        public string ServiceHostAndPorts { get; set; }
        public string ServiceAuthorization { get; set; }
        public Guid? PolicyId { get; set; }
    }

    public class ApplicationCreateModel : ApplicationUpdateModel
    {
    }

    public class AGApplicationModel : ApplicationUpdateModel
    {
        public Guid Id { get; set; }
        public Guid? CategoryId { get; set; }
        public string LoadBalancerType { get; set; }
        public int? TimeoutValue { get; set; }
        public bool IsDeployed { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public List<BaseApiModel> Apis { get; set; }
        public PolicyModel Policy { get; set; }
    }

    public class BaseApplicationModel
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string BasePath { get; set; }
        public string Description { get; set; }
        public Guid? CategoryId { get; set; }
        public bool IsDeployed { get; set; }
    }

    public class ApplicationQueryModel : BaseQueryModel
    {
        public Guid? CategoryId { get; set; }
    }

    public class DocumentConfigModel
    {
        public string Description { get; set; }
        public string MetadataContent { get; set; }
    }

    public interface IApplicationHandler : ICrudHandler<AGApplicationModel, BaseApplicationModel, ApplicationCreateModel, ApplicationUpdateModel, ApplicationQueryModel>
    {
        Task<AGApplicationModel> FindAsync(Guid id, bool includeDetail);
        Task<AGApplicationModel> UpdateAdvancedConfigAsync(Guid id, ApiAdvancedConfigModel request);
        Task<AGApplicationModel> UpdateDocumentConfigAsync(Guid id, DocumentConfigModel request);
        Task<ApiAdvancedConfigModel> FindAdvancedConfigAsync(Guid id);
        Task<DocumentConfigModel> FindDocumentConfigAsync(Guid id);
        Task<bool> DeployAsync(Guid id);
        Task<FileConfiguration> DeployConfigAsync();
        Task<bool> ApplyConfigAsync(FileConfiguration config);
        Task<bool> ApplyConfigAsync(FileConfiguration config, string gatewayUri);
        Task<string> GetApplyConfigProcessAsync();
        Task<string> ExportOpenApiAsync(Guid id);
        Task<string> ExportSwaggerAsync(Guid id);
    }
}
