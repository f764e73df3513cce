/*
 * A property bag that extends PPTInfo2App. It inherits the JSON-mapped id, name and md5 members
 * and adds local playback details: the full path, the display mode, an integer origin flag, the
 * current page info, the play way, a backup file path and a macro flag. Every added member is a
 * plain auto-property, with no validation and no defaults beyond its type's own.
 */
using System;
using Com.Zenvelin.Login.Interaction.Net.NetMsgModel;
using Com.Zenvelin.Login.FileModel;

namespace Com.Zenvelin.Login.Interaction.MQTTInteraction
{
    public class PPTFileInformation : PPTInfo2App
    {
        /// <summary>
        /// 全路径
        /// </summary>
        public string FullPath
        {
            get;
            set;
        }
        /// <summary>
        /// ppt的播放模式（全屏还是窗口）
        /// </summary>
        public PPTMode CurMode
        {
            get;
            set;
        }

        /// <summary>
        /// ppp是否从云空间打开
        /// </summary>
        public Int32 RequestFrom
        {
            get;
            set;
        }

        /// <summary>
        /// 当前ppt信息(云文件转换type为0是有效)
        /// </summary>
        public Info4Pipe CurPageInfo
        {
            get;
            set;
        }
        /// <summary>
        /// 当前播放路径(云空间)
        /// </summary>
        public PlayWay CurPlayWay
        {
            get; set;
        }

        public string AutoBackFilePath
        {
            get;set;
        }

        public bool HasMacro
        {
            get; set;
        }
    }
}
