/*
 * Marker attribute with no members; it can be placed once on a class, struct, enum, constructor,
 * method, property, field, interface or delegate, and derived classes inherit it.
 */
using System;

namespace Com.Zenvelin.Internal.Ink
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = true)]
    internal class FriendAccessAllowedAttribute : System.Attribute
    {
        public FriendAccessAllowedAttribute()
        {
        }
    }
}
