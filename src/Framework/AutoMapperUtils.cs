/*
 * Offers one-call AutoMapper mapping between any two types, building one mapper per (source,
 * destination) pair on first use and caching it for all later calls. It also holds the paging and
 * search defaults that query models inherit.
 */
using System;
using System.Collections.Concurrent;
using AutoMapper;

namespace GALREVAN.Framework.Common;

public static class AutoMapperUtils
{
    private static readonly ConcurrentDictionary<(Type, Type), IMapper> _mappers = new();

    /// <summary>
    /// Under concurrent first calls the factory may run more than once, but only one mapper is
    /// stored for the pair.
    /// </summary>
    private static IMapper GetMapper<TSource, TDestination>() => _mappers.GetOrAdd((typeof(TSource), typeof(TDestination)),
        _ => new MapperConfiguration(cfg => cfg.CreateMap<TSource, TDestination>()).CreateMapper());

    public static TDestination AutoMap<TSource, TDestination>(TSource source) => GetMapper<TSource, TDestination>().Map<TDestination>(source);

    /// <summary>
    /// This overload fills the given destination object and returns it.
    /// </summary>
    public static TDestination AutoMap<TSource, TDestination>(TSource source, TDestination destination) =>
        GetMapper<TSource, TDestination>().Map(source, destination);
}

public class BaseQueryModel
{
    /// <summary>
    /// Page 1 and size 20 apply when a request leaves them out.
    /// </summary>
    public int Page { get; set; } = 1;
    public int Size { get; set; } = 20;
    public string FullTextSearch { get; set; }
}
