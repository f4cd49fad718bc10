// Stand-in for the configuration types of the Ocelot gateway package, which no registry here
// serves: the data shapes of the routing configuration that is built and sent to the gateways.
using System.Collections.Generic;

namespace Ocelot.Configuration.File;

public class FileConfiguration
{
    public List<FileRoute> Routes { get; set; } = new List<FileRoute>();
    public FileGlobalConfiguration GlobalConfiguration { get; set; } = new FileGlobalConfiguration();
}

public class FileRoute
{
    public string DownstreamPathTemplate { get; set; }
    public string UpstreamPathTemplate { get; set; }
    public List<string> UpstreamHttpMethod { get; set; }
    public string DownstreamScheme { get; set; }
    public List<FileHostAndPort> DownstreamHostAndPorts { get; set; }
    public Dictionary<string, string> UpstreamHeaderTransform { get; set; }
    public FileRateLimitRule RateLimitOptions { get; set; }
    public FileLoadBalancerOptions LoadBalancerOptions { get; set; }
    public FileQoSOptions QoSOptions { get; set; }
}

public class FileHostAndPort
{
    public string Host { get; set; }
    public int Port { get; set; }
}

public class FileGlobalConfiguration
{
    public string BaseUrl { get; set; }
}

public class FileRateLimitRule
{
    public bool EnableRateLimiting { get; set; }
    public string Period { get; set; }
    public double PeriodTimespan { get; set; }
    public long Limit { get; set; }
}

public class FileLoadBalancerOptions
{
    public string Type { get; set; }
}

public class FileQoSOptions
{
    public int TimeoutValue { get; set; }
}
