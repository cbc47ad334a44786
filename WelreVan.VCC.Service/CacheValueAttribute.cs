using System;

namespace WelreVan.VCC.Service
{
    /// <summary>
    /// Marks a proxied property whose first remote value is kept and served locally afterwards.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CacheValueAttribute : Attribute
    {
    }
}
