/*
 * Wraps a named pipe with an init flag: Init runs event setup once and sets the flag, UnInit tears
 * it down only if the flag is set, and a disconnect calls UnInit, so Init can run again on the
 * next connection.
 */
using Com.Zenvelin.SC.Network.RDEP;
namespace Com.Zenvelin.Mate.NamePipe
{
    class MatePipe : NamedPipe.PipeInterfaces
    {
        /// <summary>
        /// 初始化
        /// </summary>
        private bool isInit = false;
        public bool IsInit => isInit;
        /// <summary>
        /// 是否 Dispose
        /// </summary>
        private bool isDispose = false;
        public bool IsDispose => isDispose;

        /// <summary>
        /// 初始化
        /// </summary>
        public void Init()
        {
            if (isInit)
                return;

            InitEvent();
            isInit = true;
        }

        /// <summary>
        /// 反初始化
        /// </summary>
        public void UnInit()
        {
            if (isInit)
            {
                // The flag is cleared before teardown, so a repeated UnInit during teardown
                // returns at once.
                isInit = false;
                UnInitEvent();
            }
        }

        public override void SendMsg(string msg, Communicator comm = null, bool isResend = true)
        {
            base.SendMsg(msg, comm, isResend);
        }

        protected override void OnDisConnected(Communicator comm)
        {
            base.OnDisConnected(comm);
            UnInit();
        }

        private void InitEvent()
        {

        }
        private void UnInitEvent()
        {

        }
    }
}
