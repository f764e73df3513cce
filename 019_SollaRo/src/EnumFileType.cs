/*
 * Categories of file: directory, video, audio, picture, plus None.
 */
namespace SollaRo
{
    public enum EnumFileType
    {
        Dir,
        Video,
        Audio,
        Pic,
        None
    }
}
