namespace Com.Zenvelin.VelriVan.TaskCenter
{
    /// <summary>
    /// A background task TaskManager holds: started by Init, stopped by UnInit.
    /// </summary>
    interface ITask
    {
        bool IsInit { get; }

        void Init();

        void UnInit();
    }
}
