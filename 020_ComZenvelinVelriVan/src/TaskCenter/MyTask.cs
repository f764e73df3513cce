/*
 * Base for tasks. The constructor creates a log4net logger named after the concrete type, and Init
 * and UnInit only flip the flag that IsInit reports, which subclasses check to guard repeated
 * calls.
 */
using System;

namespace Com.Zenvelin.VelriVan.TaskCenter
{
    internal abstract class MyTask : ITask, IDisposable
    {
        protected readonly log4net.ILog Log;

        bool isInit = false;

        public abstract void Dispose();

        public virtual bool IsInit
        {
            get => isInit;
        }

        public MyTask()
        {
            Log = log4net.LogManager.GetLogger(GetType().Name);
        }

        public virtual void Init()
        {
            isInit = true;
        }

        public virtual void UnInit()
        {
            isInit = false;
        }
    }
}
