/*
 * Empty marker attribute whose summary describes it as flagging a property that must not be
 * serialized.
 */
using System;

namespace Com.Zenvelin.MateFiles.Pages
{
    /// <summary>
    /// 属性为不可序列化
    /// </summary>
    class AtomIgnoreAttribute : Attribute
    {
        public AtomIgnoreAttribute()
        {
        }
    }
}
