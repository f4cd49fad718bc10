using System;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.Common.Responses;

namespace GALREVAN.APIGateway.Admin.BussinessLogic
{
    public class ApiUpdateModel
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Path { get; set; }
        public string Method { get; set; }
        public string ServiceScheme { get; set; }
        public string ServiceHostAndPorts { get; set; }
        public string ServiceAuthorization { get; set; }
        public Guid? PolicyId { get; set; }
    }

    public class ApiCreateModel : ApiUpdateModel
    {
        public Guid ApplicationId { get; set; }
    }

    public class ApiModel : ApiCreateModel
    {
        public Guid Id { get; set; }
        public string LoadBalancerType { get; set; }
        public int? TimeoutValue { get; set; }
        public string RequestExample { get; set; }
        public string ResponseExample { get; set; }
        public DateTime CreatedOnDate { get; set; }
        public BaseApplicationModel Application { get; set; }
        public PolicyModel Policy { get; set; }
    }

    public class BaseApiModel
    {
        public Guid Id { get; set; }
        public Guid ApplicationId { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string Method { get; set; }
    }

    public class ExtendApiModel : BaseApiModel
    {
        public string ApplicationName { get; set; }
        public string UpstreamPath { get; set; }
    }

    public class ApiQueryModel : BaseQueryModel
    {
        public Guid? ApplicationId { get; set; }
    }

    public class ApiAdvancedConfigModel
    {
        public string LoadBalancerType { get; set; }
        public int? TimeoutValue { get; set; }
    }

    public class ApiDocumentConfigModel
    {
        public string Description { get; set; }
        public string RequestExample { get; set; }
        public string ResponseExample { get; set; }
    }

    public class ApiServiceAuthorizationModel
    {
        public string Type { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Token { get; set; }
    }

    public interface IApiHandler : ICrudHandler<ApiModel, BaseApiModel, ApiCreateModel, ApiUpdateModel, ApiQueryModel>
    {
        Task<ApiModel> FindAsync(Guid id, bool includeDetail);
        Task<ApiAdvancedConfigModel> UpdateAdvancedConfigAsync(Guid id, ApiAdvancedConfigModel request);
        Task<ApiDocumentConfigModel> UpdateDocumentConfigAsync(Guid id, ApiDocumentConfigModel request);
        Task<ApiAdvancedConfigModel> FindAdvancedConfigAsync(Guid id);
        Task<ApiDocumentConfigModel> FindDocumentConfigAsync(Guid id);
        Task<Pagination<ExtendApiModel>> GetPageExtendAsync(ApiQueryModel query);
    }
}
