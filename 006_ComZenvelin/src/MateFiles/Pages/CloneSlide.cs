/*
 * A SlidePage subtype that adds only a parameterless constructor.
 */
namespace Com.Zenvelin.MateFiles.Pages
{
    /// <summary>
    ///  这个页只能不可输出
    /// </summary>
    public class CloneSlide:SlidePage
    {
        public CloneSlide()
        {

        }
    }
}
