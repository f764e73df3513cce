/*
 * Keeps one process-wide list of ITask objects. InitTasks adds the web and message interface
 * singletons, and AddTask ignores a task that is already listed. Disposing the manager calls
 * UnInit on each listed task and empties the list. UnInstances disposes the current manager and
 * clears the static reference, so the next Instances() call builds a fresh, empty one.
 */
using Com.Zenvelin.VelriVan.Msgs;
using Com.Zenvelin.VelriVan.WebInteraction;
using Com.Zenvelin.VelriVan.MessageCenter;
using Com.Zenvelin.Utils;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Com.Zenvelin.VelriVan.TaskCenter
{
    internal class TaskManager : IDisposable
    {
        static TaskManager main;
        List<ITask> tasks;

        private TaskManager()
        {
            tasks = new List<ITask>();
        }

        public static TaskManager Instances()
        {
            if (main == null)
            {
                main = new TaskManager();
            }
            return main;
        }

        public static void UnInstances()
        {
            if (main == null)
            {
                return;
            }
            main.Dispose();
            main = null;
        }

        public void AddTask(ITask task)
        {
            if (tasks.Contains(task))
            {
                return;
            }
            tasks.Add(task);
        }

        public void RemoveTask(ITask task)
        {
            tasks.Remove(task);
        }

        #region IDisposable Support
        private bool disposedValue = false; // 要检测冗余调用

        /// <summary>
        /// disposedValue turns later Dispose calls into no-ops, so the listed tasks are
        /// un-initialized at most once per manager.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    foreach (var task in tasks)
                    {
                        task.UnInit();
                    }
                    tasks.Clear();
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        internal void InitTasks()
        {
            AddTask(WebInterfaces.Instances());
            // WebInterfaces is added before this block, so it stays listed even if fetching
            // MsgInterfaces throws. An InvalidCastException is dropped without logging; any other
            // exception is logged and the task is not added.
            try
            {
                AddTask(MsgInterfaces.Instances());
            }
            catch (InvalidCastException)
            {

            }
            catch (Exception e)
            {
                LogUtil.Log.Error("InitTasks", e);
            }
        }
    }
}
