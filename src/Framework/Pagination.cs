/*
 * One page of results with its items, page number, page size, total item count and page count.
 */
using System.Collections.Generic;

namespace GALREVAN.Framework.Common.Responses;

public class Pagination<T>
{
    public List<T> Content { get; set; }
    public int Page { get; set; }
    public int Size { get; set; }
    public int TotalElements { get; set; }
    public int TotalPages { get; set; }
}
