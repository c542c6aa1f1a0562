/*
 * Marker attribute with no data that can be put only on properties.
 */
using System;

namespace altavel.Custom
{
    [AttributeUsage(AttributeTargets.Property)]
    public class UpdateablePropertyAttribute : Attribute
    {
        public UpdateablePropertyAttribute()
        {
        }
    }
}
