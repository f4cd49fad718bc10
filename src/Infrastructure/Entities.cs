/*
 * Persisted entity classes for the admin store. Six of them inherit a Guid Id, a Name and a
 * creation date from AmEntity. The two link classes and AmGlobalConfig do not inherit it: the link
 * classes are keyed by their id pair in AMContext, and AmGlobalConfig has an int Id.
 */
using System;
using System.Collections.Generic;

namespace GALREVAN.APIGateway.Admin.Infrastructure;

public abstract class AmEntity
{
    public Guid Id { get; set; }
    public string Name { get; set; }
    public DateTime CreatedOnDate { get; set; }
}

public class AmApplication : AmEntity
{
    public string BasePath { get; set; }
    public string Description { get; set; }
    public string SwaggerContent { get; set; }
    public string TRANGTHAIDANGKY { get; set; }
    public string MetadataContent { get; set; }
    public string Region { get; set; }
    public string Type { get; set; }
    public string ServiceScheme { get; set; }
    /// <summary>
    /// Kept as one string; the tests store values such as "a:1,b:2".
    /// </summary>
    public string ServiceHostAndPorts { get; set; }
    /// <summary>
    /// Kept as text; in the API tests an authorization object sent to connection_config comes back
    /// serialized into this string.
    /// </summary>
    public string ServiceAuthorization { get; set; }
    /// <summary>
    /// PolicyId and CategoryId are plain nullable ids with no foreign key declared in AMContext.
    /// SubscriberHandler matches on CategoryId when it registers a category.
    /// </summary>
    public Guid? PolicyId { get; set; }
    public Guid? CategoryId { get; set; }
    public string LoadBalancerType { get; set; }
    public int? TimeoutValue { get; set; }
    public bool IsDeployed { get; set; }
}

public class AmApi : AmEntity
{
    /// <summary>
    /// This is the required foreign key to AmApplication that AMContext configures.
    /// </summary>
    public Guid ApplicationId { get; set; }
    public string Description { get; set; }
    public string Path { get; set; }
    public string Method { get; set; }
    public string ServiceScheme { get; set; }
    public string ServiceHostAndPorts { get; set; }
    public string ServiceAuthorization { get; set; }
    public Guid? PolicyId { get; set; }
    public string LoadBalancerType { get; set; }
    public int? TimeoutValue { get; set; }
    public string RequestExample { get; set; }
    public string ResponseExample { get; set; }
}

public class AmCategory : AmEntity
{
    public string Description { get; set; }
    /// <summary>
    /// Nullable parent id; category registration reads only the direct CategoryId of applications
    /// and never walks this chain.
    /// </summary>
    public Guid? ParentId { get; set; }
}

public class AmPolicy : AmEntity
{
    public string Description { get; set; }
    public string Period { get; set; }
    public double PeriodTimespan { get; set; }
    public long Limit { get; set; }
}

public class AmSubscriber : AmEntity
{
    public string Email { get; set; }
    public string Description { get; set; }
}

public class AmToken : AmEntity
{
    /// <summary>
    /// Nullable, so a token can exist without a subscriber; a subscriber-filtered listing never
    /// returns it.
    /// </summary>
    public Guid? SubscriberId { get; set; }
    public string AccessToken { get; set; }
    public DateTime? ExpiredDate { get; set; }
}

/// <summary>
/// Link row with no key property of its own; AMContext keys it by both ids.
/// </summary>
public class AmSubscriberApplication
{
    public Guid SubscriberId { get; set; }
    public Guid ApplicationId { get; set; }
}

public class AmSubscriberApi
{
    public Guid SubscriberId { get; set; }
    public Guid ApiId { get; set; }
}

public class AmGlobalConfig
{
    /// <summary>
    /// An int key, unlike the Guid Id of the AmEntity types.
    /// </summary>
    public int Id { get; set; }
    public string BaseUrl { get; set; }
    public List<string> GatewayUris { get; set; }
}
