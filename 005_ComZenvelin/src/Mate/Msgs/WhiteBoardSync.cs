using Com.Zenvelin.Constant;
using Com.Zenvelin.Event;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.Mate.WebInteraction;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.Utils;
using Com.Zenvelin.Web.Model;
using Com.Zenvelin.WhiteBoard;
using Com.Zenvelin.WhiteBoard.Msgs;
using Com.Zenvelin.WhiteBoard.UndoRedo;
using EventCore;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Zenvelin.Mate.Msgs
{
    /// <summary>
    /// Sends the whiteboard's local changes out. Each change the board raises on the event bus
    /// becomes the message the receiving side reads (EditControl.UpdateShapes and UpdatePages,
    /// through TextMsgConverter), published by MqttInterfaces on client/broadcast/&lt;uid&gt;; the
    /// files the change brings (UpFiles: id -> local file) are uploaded first. While the service
    /// cannot be reached the changes wait, in order, in its own list (their keys also in
    /// GlobalConfig.MsgInterfaceDic, so the board keeps their shapes meanwhile), and go out when the network is back or the next change comes.
    /// MateModule starts it with the user's file and stops it with it.
    /// </summary>
    public class WhiteBoardSync
    {
        /// <summary>
        /// The ids the board sends as literals: all pen strokes of a page cleared (CleanPen), a
        /// batch of shape changes (ShapesEventData), the page's zoom and pan, a batch of pages
        /// (PagesEventMsg).
        /// </summary>
        private const long CleanPenEventId = 114;
        private const long ShapesEventId = 115;
        private const long PageMatrixEventId = 119;
        private const long PagesEventId = 105;

        private static readonly long[] EventIds =
        {
            UpdateAtomEvents.Default, UpdateAtomEvents.UpdateAtomInsert, UpdateAtomEvents.UpdateAtomDelete,
            UpdateAtomEvents.UpdateAtomUpdate, UpdateAtomEvents.UpdateAtomMove, (long)WhiteBoardEventTypes.SolidGeometryChange,
            CleanPenEventId, ShapesEventId,
            PageUpdateType.PAGE_ADD, PageUpdateType.PAGE_REMOVE, (long)MsgType.PageBackGroundChange,
            (long)MsgType.FileUploadNotify, PageMatrixEventId, PagesEventId,
        };

        /// <summary>
        /// A change ready to go: its message's JSON under its send-queue key, and the files to
        /// upload before it.
        /// </summary>
        private class Outgoing
        {
            public string Key;
            public string Json;
            public Dictionary<string, string> Files;
        }

        private readonly List<Outgoing> waiting = new List<Outgoing>();
        private bool isStart;
        private int sending;

        public void Start()
        {
            if (isStart)
            {
                return;
            }
            isStart = true;
            foreach (long id in EventIds)
            {
                EventBus.GetInstance().Register(id, BoardChangedHandler);
            }
            EventBus.GetInstance().Register<NetChangedEventData>(NetChangedHandler);
        }

        /// <summary>
        /// Stops listening and drops the changes not sent yet (they belong to the user who left).
        /// </summary>
        public void Stop()
        {
            if (!isStart)
            {
                return;
            }
            isStart = false;
            foreach (long id in EventIds)
            {
                EventBus.GetInstance().UnRegister(id, BoardChangedHandler);
            }
            EventBus.GetInstance().UnRegister<NetChangedEventData>(NetChangedHandler);
            lock (waiting)
            {
                waiting.ForEach(o => GlobalConfig.MsgInterfaceDic.TryRemove(new KeyValuePair<string, object>(o.Key, o.Json)));
                waiting.Clear();
            }
        }

        private void BoardChangedHandler(object sender, IEventData eventData)
        {
            try
            {
                switch (eventData)
                {
                    case ShapeEventData clean when clean.EventId == CleanPenEventId:
                        // every pen stroke of the page cleared: the receiver clears its own (SetAll)
                        Send(clean.PageId + ActionType.SetAll, new CleanMsg(MateGlobal.Instance.CurrentFile?.FileId, clean.PageId) { ActionType = ActionType.SetAll }, null);
                        break;
                    case ShapeEventData shape:
                        SendShapes(shape.PageId, new[] { shape }, shape.UpFiles);
                        break;
                    case ShapesEventData shapes:
                        SendShapes(shapes.PageId, shapes, shapes.UpFiles);
                        break;
                    case PagesEventMsg pages:
                        SendPageDeletes(pages.Select(p => p.Content).Where(p => p != null));
                        break;
                    case PageEventMsg page:
                        SendPage(page);
                        break;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error("WhiteBoardSync " + eventData.EventId, ex);
            }
        }

        private void NetChangedHandler(object sender, IEventData eventData)
        {
            NetChangedEventData netChanged = eventData as NetChangedEventData;
            if (netChanged != null && !netChanged.IsError)
            {
                Flush();
            }
        }

        /// <summary>
        /// Shape changes of one page as the receiver carries them out: one ShapeMsg, or a BatchMsg
        /// of several. An insert is an add moved to its layer, an update the shape deleted and
        /// added again at its layer.
        /// </summary>
        private void SendShapes(string pageId, IEnumerable<ShapeEventData> changes, Dictionary<string, string> upFiles)
        {
            List<ShapeMsg> ops = new List<ShapeMsg>();
            Dictionary<string, string> files = new Dictionary<string, string>(upFiles ?? new Dictionary<string, string>());
            foreach (ShapeEventData change in changes.Where(c => c.Content != null))
            {
                foreach (KeyValuePair<string, string> file in change.UpFiles ?? new Dictionary<string, string>())
                {
                    files[file.Key] = file.Value;
                }
                switch (change.EventId)
                {
                    case UpdateAtomEvents.Default:
                        ops.Add(new ShapeMsg(change.Content, change.PageId) { ActionType = ActionType.Add, ShapeIdx = change.ShapeIndex });
                        break;
                    case UpdateAtomEvents.UpdateAtomDelete:
                        ops.Add(new ShapeMsg(change.Content, change.PageId) { ActionType = ActionType.Delete, ShapeIdx = change.ShapeIndex });
                        break;
                    case UpdateAtomEvents.UpdateAtomUpdate:
                    case (long)WhiteBoardEventTypes.SolidGeometryChange:
                        ops.Add(new ShapeMsg(change.Content, change.PageId) { ActionType = ActionType.Delete, ShapeIdx = change.ShapeIndex });
                        goto case UpdateAtomEvents.UpdateAtomInsert;
                    case UpdateAtomEvents.UpdateAtomInsert:
                        ops.Add(new ShapeMsg(change.Content, change.PageId) { ActionType = ActionType.Add, ShapeIdx = change.ShapeIndex });
                        goto case UpdateAtomEvents.UpdateAtomMove;
                    case UpdateAtomEvents.UpdateAtomMove:
                        if (change.ShapeIndex >= 0)
                        {
                            ops.Add(new ShapeMsg(change.Content, change.PageId) { ActionType = ActionType.SetIdx, ShapeIdx = change.ShapeIndex, NewIdx = change.ShapeIndex });
                        }
                        break;
                }
            }
            if (ops.Count == 1)
            {
                Send(ops[0].KeyId, ops[0], files);
            }
            else if (ops.Count > 1)
            {
                // several pictures inserted at once carry their page in each change only
                BatchMsg batch = new BatchMsg { PageId = pageId ?? ops[0].PageId };
                batch.Operations.AddRange(ops);
                Send(Guid.NewGuid().ToString("N") + string.Join(",", ops.Select(o => o.ShapeId).Distinct()), batch, files);
            }
        }

        private void SendPage(PageEventMsg change)
        {
            SlidePage page = change.Content;
            if (page == null)
            {
                // a page removed by its index alone: the board does that only for a remote delete
                return;
            }
            switch (change.EventId)
            {
                case PageUpdateType.PAGE_ADD:
                    PageMsg add = new PageMsg(page) { ActionType = ActionType.Insert, PageIdx = change.PageIndex };
                    Send(add.KeyId, add, null);
                    break;
                case PageUpdateType.PAGE_REMOVE:
                    SendPageDeletes(new[] { page });
                    break;
                case (long)MsgType.PageBackGroundChange:
                    SendPageAttr(page.Id, "bgBrush", page.BgColor.ToString());
                    break;
                case PageMatrixEventId:
                    // UpFiles carries the page's matrix here, not a file
                    SendPageAttr(page.Id, "PageMatrix", change.UpFiles[page.Id]);
                    break;
                case (long)MsgType.FileUploadNotify:
                    PageMsg thumb = new PageMsg(page.Id) { ActionType = ActionType.Update, PageIdx = change.PageIndex };
                    Send(thumb.KeyId, thumb, change.UpFiles);
                    break;
            }
        }

        private void SendPageAttr(string pageId, string name, string value)
        {
            PageAttrMsg attr = new PageAttrMsg(pageId) { PageAction = PageAction.set, PropertyName = name, PropertyValue = value };
            Send(attr.KeyId + name, attr, null);
        }

        private void SendPageDeletes(IEnumerable<SlidePage> pages)
        {
            List<string> ids = pages.Select(p => p.Id).ToList();
            if (ids.Count > 0)
            {
                PageMsg delete = new PageMsg { ActionType = ActionType.DeleteSpecial, DeleteIds = ids };
                Send(ActionType.DeleteSpecial + string.Join(",", ids), delete, null);
            }
        }

        private void Send(string key, TextMsg msg, Dictionary<string, string> files)
        {
            Outgoing change = new Outgoing
            {
                Key = key,
                Json = msg.GetJsonText(),
                Files = new Dictionary<string, string>(files ?? new Dictionary<string, string>())
            };
            lock (waiting)
            {
                waiting.Add(change);
            }
            GlobalConfig.MsgInterfaceDic[key] = change.Json;
            Flush();
        }

        /// <summary>
        /// Sends what waits, one change after the other; stops at a file the service cannot be
        /// reached for, which is sent again first next time.
        /// </summary>
        private async void Flush()
        {
            while (Interlocked.CompareExchange(ref sending, 1, 0) == 0)
            {
                bool blocked = await SendWaiting();
                Volatile.Write(ref sending, 0);
                lock (waiting)
                {
                    if (blocked || waiting.Count == 0)
                    {
                        return;
                    }
                }
            }
        }

        private async Task<bool> SendWaiting()
        {
            while (true)
            {
                Outgoing next;
                lock (waiting)
                {
                    if (waiting.Count == 0)
                    {
                        return false;
                    }
                    next = waiting[0];
                }
                try
                {
                    foreach (KeyValuePair<string, string> file in next.Files.ToList())
                    {
                        if (File.Exists(file.Value))
                        {
                            ResultBase<object> result = await WebInterfaces.Main.UploadFile(file.Key, file.Value);
                            if (!result.Success && result.Code == 0)
                            {
                                LogUtil.Log.Info("WhiteBoardSync: upload waits for the network " + file.Key);
                                return true;
                            }
                            if (!result.Success)
                            {
                                LogUtil.Log.Error("WhiteBoardSync upload " + file.Key + ": " + result.Code + " " + result.Message);
                            }
                        }
                        else
                        {
                            LogUtil.Log.Error("WhiteBoardSync: no file " + file.Value);
                        }
                        next.Files.Remove(file.Key);
                    }
                    lock (waiting)
                    {
                        if (!waiting.Remove(next))
                        {
                            // dropped by Stop meanwhile
                            continue;
                        }
                    }
                    MqttInterfaces.Instances().PushMsg(next.Key, next.Json);
                }
                catch (Exception ex)
                {
                    LogUtil.Log.Error("WhiteBoardSync " + next.Key, ex);
                    lock (waiting)
                    {
                        waiting.Remove(next);
                    }
                }
                GlobalConfig.MsgInterfaceDic.TryRemove(new KeyValuePair<string, object>(next.Key, next.Json));
            }
        }
    }
}
