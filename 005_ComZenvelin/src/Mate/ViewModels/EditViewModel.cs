/*
 * View model for the edit view that exposes an activation flag, which raises change notification,
 * and a size that does not. It also exposes the shared MateGlobal instance for binding. Dispose
 * calls UnInit at most once, guarded by a flag.
 */
using System.Windows;
using System.Windows.Controls;
using Com.Zenvelin.Mate.Dictionaries;
using Com.Zenvelin.WhiteBoard;

namespace Com.Zenvelin.Mate.ViewModels {
    public class EditViewModel : NotifyProperty {

        public Size ActualSize {
            get { return actualSize; }
            // Setting this raises no property-changed event, so bindings to ActualSize will not
            // refresh.
            set { actualSize = value; }
        }

        private bool isActived;
        private Size actualSize;

        public bool IsActived {
            get { return isActived; }
            set {
                isActived = value;
                // Notification is raised on every set, even when the value is unchanged.
                SetPropretyChanged(this, "IsActived");
            }
        }

        public MateGlobal Global {
            get { return MateGlobal.Instance; }
        }


        public EditViewModel() {
            Init();
        }

        public void Init() {

        }

        public void UnInit() {

        }

        private bool disposedValue = false;

        public void Dispose() {
            Log.Info("EditView Dispose:" + disposedValue);
            // Repeated Dispose calls are still logged but do not run UnInit again.
            if (!disposedValue) {
                disposedValue = true;
                UnInit();
            }
        }
    }
}
