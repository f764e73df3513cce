/*
 * Tags a class with an integer message id, which the executer lookup compares with a requested id
 * to choose the handler class to create.
 */
using System;

namespace Com.Zenvelin.AppInteraction.Interaction.Net.Atttributes
{
    [AttributeUsage(AttributeTargets.Class)]
    class ClassAttribute : Attribute
    {
        private int msgId;
        /// <summary>
        /// 求流水id主键
        /// </summary>
        public int MsgId
        {
            get { return msgId; }
            set { msgId = value; }
        }


        public ClassAttribute(int msgID)
        {
            this.msgId = msgID;
        }
    }
}
