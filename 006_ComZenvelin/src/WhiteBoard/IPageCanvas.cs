/*
 * Declares page navigation for a canvas: step back or forward, add, jump to or delete pages.
 */
namespace Com.Zenvelin.WhiteBoard
{
    public interface IPageCanvas
    {
        void Pre();

        void Next();

        void AddPage(int index = -1);

        void GotoPage(int index);

        void DeletePages(params int[] index);
    }

}
