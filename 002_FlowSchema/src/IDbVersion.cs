/*
 * Contract for objects that carry a settable Guid marking their database version.
 */
using System;

namespace Flow.Schema
{
    public interface IDbVersion
    {
        Guid DbVersionGuid { get; set; }
    }
}
