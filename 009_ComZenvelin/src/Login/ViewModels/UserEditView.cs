/*
 * Holds editable copies of the current user's name, stage and subject for a form and submits them
 * through Main.UserEdit. Each value is read from Global.CurUser the first time it is read while
 * still unset. The selection and name setters raise change notices for the properties that depend
 * on them, so bound controls re-read Subjects and IsAllow. EditUser starts the asynchronous
 * request, and EditEnd runs after it to write the chosen values back to Global.CurUser or show an
 * error message. Init and UnInit only toggle a flag, and Dispose calls UnInit.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.Login.Dictionaries;
using static Com.Zenvelin.Login.WebInteraction.AuthInterfaces;
using Com.Zenvelin.Web.Model;

namespace Com.Zenvelin.Login.ViewModels
{
    /// <summary>
    /// 用户编辑ViewModel
    /// </summary>
    public class UserEditView : NotifyProperty, Com.Zenvelin.ViewModels.IViewModel, IDisposable
    {
        /// <summary>
        /// 缓冲区 姓名
        /// </summary>
        private string userName;

        /// <summary>
        /// Set by Init and cleared by UnInit; no other member changes it.
        /// </summary>
        private bool isInit;

        public bool IsInit
        {
            get
            {
                return isInit;
            }
        }

        /// <summary>
        /// 阶段列表
        /// </summary>
        public List<Stage> Stages
        {
            get
            {
                return Global.Stages;
            }
        }

        /// <summary>
        /// 当前选择的阶段
        /// </summary>
        public Stage SelectStage
        {
            get
            {
                // The first read with no selection takes the current user's first stage, so a user
                // with stages [A, B] starts on A; a user with no stages leaves it null.
                if (selectStage == null && Global.CurUser.Stages.Count > 0)
                {
                    selectStage = Global.CurUser.Stages[0];
                }
                return selectStage;
            }
            set
            {
                selectStage = value;
                // A new stage changes where Subjects comes from and may change IsAllow, so notices
                // go out for both.
                SetPropretyChanged("SelectStage");
                SetPropretyChanged("Subjects");
                SetPropretyChanged("IsAllow");
            }
        }

        /// <summary>
        /// 缓冲区 选择的阶段
        /// </summary>
        private Stage selectStage;

        /// <summary>
        /// 科目列表
        /// </summary>
        public List<Subject> Subjects
        {
            get
            {
                // The subject list is the selected stage's own list, and it is null while no stage
                // is chosen.
                if (selectStage == null)
                {
                    return null;
                }
                return selectStage.Subjects;
            }
        }

        public Subject SelectSubject
        {
            get
            {
                // Same default as the stage: the current user's first subject, or null if the user
                // has none.
                if (selectSubject == null && Global.CurUser.Subjects.Count > 0)
                {
                    selectSubject = Global.CurUser.Subjects[0];
                }
                return selectSubject;
            }
            set
            {
                selectSubject = value;
                SetPropretyChanged("SelectSubject");
                SetPropretyChanged("IsAllow");
            }
        }

        private Subject selectSubject;

        /// <summary>
        /// 错误消息
        /// </summary>
        public string ErrorMsg
        {
            get
            {
                return errorMsg;
            }
            set
            {
                errorMsg = value;
                SetPropretyChanged("ErrorMsg");
            }
        }

        private string errorMsg;

        /// <summary>
        /// 全局属性
        /// </summary>
        public GlobalProperty Global
        {
            get
            {
                return GlobalProperty.Instance;
            }
        }

        /// <summary>
        /// 姓名
        /// </summary>
        public string UserName
        {
            get
            {
                // An empty buffer falls back to the stored name, so after the field is set to ""
                // the next read returns Global.CurUser.Name again.
                if (String.IsNullOrEmpty(userName))
                {
                    userName = Global.CurUser.Name;
                }
                return userName;
            }
            set
            {
                userName = value;
                SetPropretyChanged("UserName");
                SetPropretyChanged("IsAllow");
            }
        }

        /// <summary>
        /// 是否允许修改
        /// </summary>
        public bool IsAllow
        {
            get
            {
                // Stage and subject are checked through their fields, so each counts only once it
                // is set or filled by a read of its property; the name goes through its getter and
                // gets the fallback.
                if (selectStage != null && selectSubject != null && !String.IsNullOrWhiteSpace(UserName))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// 构造
        /// </summary>
        public UserEditView()
        {
            
        }

        /// <summary>
        /// 开始修改
        /// </summary>
        public void EditUser()
        {
            // EditEnd runs when the task ends, whether it completes, faults or is cancelled; the
            // property reads apply the same defaults the form shows.
            Main.UserEdit(UserName, SelectStage.StageId, SelectSubject.SubjectId).ContinueWith(EditEnd);
        }

        /// <summary>
        /// 修改结束
        /// </summary>
        /// <param name="obj"></param>
        private void EditEnd(Task<ResultBase<bool>> obj)
        {
            // A faulted or cancelled request reports its exception message and leaves
            // Global.CurUser unchanged.
            if (obj.IsCanceled || obj.IsFaulted)
            {
                this.ErrorMsg = obj.Exception.Message;
                return;
            }
            var result = obj.Result;
            if (result.Success)
            {
                Global.CurUser.Name = UserName;
                // On success the user's lists are replaced with only the chosen stage and subject,
                // and any others are dropped.
                Global.CurUser.Stages = new List<Stage> { selectStage };
                Global.CurUser.Subjects = new List<Subject> { selectSubject };
            }
            else
            {
                this.ErrorMsg = result.Message;
            }
        }

        public void Dispose()
        {
            UnInit();
        }

        public bool Init()
        {
            isInit = true;
            return isInit;
        }

        public bool UnInit()
        {
            // Always ends with the flag false, so UnInit always returns false.
            if (isInit)
            {
                isInit = false;
            }
            return isInit;
        }
    }
}
