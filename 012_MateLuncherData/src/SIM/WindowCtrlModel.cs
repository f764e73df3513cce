/*
 * Wraps one integer window action. The empty constructor lets a serializer create an instance
 * before it sets action.
 */
using Newtonsoft.Json;

namespace MateLuncher.Data.SIM
{
    public class WindowCtrlModel
    {
        public WindowCtrlModel()
        {

        }
        public WindowCtrlModel(int action_)
        {
            action = action_;
        }

        public int action { get; set; }
    }
}
