using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GALREVAN.Framework.Common;

namespace GALREVAN.APIGateway.Admin.BussinessLogic;

public class SubscriberCreateModel
{
    public string Name { get; set; }
    public string Email { get; set; }
    public string Description { get; set; }
}

public class SubscriberModel : SubscriberCreateModel
{
    public Guid Id { get; set; }
}

public class SubscriberQueryModel : BaseQueryModel
{
}

public class RegisterGroup
{
    public Guid CategoryId { get; set; }
}

public class RegisterApplication
{
    public List<Guid> ApplicationIds { get; set; }
}

public class RegisterApi
{
    public List<Guid> ApiIds { get; set; }
}

public class RegisterApiCustom
{
    public Guid? SubscriberId { get; set; }
    public string SubscriberName { get; set; }
    public List<Guid> ApiIds { get; set; }
}

public interface ISubscriberHandler : ICrudHandler<SubscriberModel, SubscriberModel, SubscriberCreateModel, SubscriberModel, SubscriberQueryModel>
{
    Task<bool> RegisterGroupAsync(Guid id, RegisterGroup request);
    Task<bool> RegisterApplicationAsync(Guid id, RegisterApplication request);
    Task<List<BaseApplicationModel>> GetRegisteredApplicationAsync(Guid id);
    Task<bool> UnRegisterApplicationAsync(Guid id, Guid applicationId);
    Task<bool> RegisterApiAsync(Guid id, RegisterApi request);
    Task<List<BaseApiModel>> GetRegisteredApiAsync(Guid id);
    Task<bool> UnRegisterApiAsync(Guid id, Guid apiId);
    Task<RegisterApiCustom> RegisterCustomAsync(RegisterApiCustom request);
    Task<List<RegisterApiCustom>> SyncRegisterCollection();
}
