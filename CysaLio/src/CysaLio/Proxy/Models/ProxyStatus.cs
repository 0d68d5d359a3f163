/*
 * Result of a proxy lookup: whether a proxy applies, and its address.
 */
using System;

namespace CysaLio.Proxy.Models
{
    internal class ProxyStatus
    {
        public bool IsEnabled { get; set; }
        public Uri Uri { get; set; }
    }
}
