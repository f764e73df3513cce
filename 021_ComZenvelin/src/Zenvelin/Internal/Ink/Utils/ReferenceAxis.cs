/*
 * Declares two enums. ReferenceAxis selects X, Y or both axes. MatrixTypes is a flags set whose
 * values combine bitwise to describe a transform.
 */
namespace Zenvelin.Internal.Ink.Utils
{
    /// <summary>基准坐标</summary>
    public enum ReferenceAxis
    {
        /// <summary>X轴</summary>
        X = 0,
        /// <summary>Y轴</summary>
        Y = 1,
        /// <summary>XY轴（默认）</summary>
        XY = 2,
    }
}
namespace Zenvelin.Internal.Ink.Utils
{
    [System.Flags]
    internal enum MatrixTypes
    {
        /// <summary>
        /// Identity is zero, meaning no flag is set, rather than a bit of its own.
        /// </summary>
        TRANSFORM_IS_IDENTITY = 0,
        TRANSFORM_IS_TRANSLATION = 1,
        TRANSFORM_IS_SCALING = 2,
        TRANSFORM_IS_UNKNOWN = 4,
    }
}
