/*
 * Holds the header fields and body of one protocol message, and can copy them field by field into
 * a new instance. The trailing comments give each field's width in bytes. NetMsgProcesser.CutData
 * recognises a frame by the 0x23 first byte that Placeholder defaults to. It then reads the 4-byte
 * length right after the 1-byte placeholder and version, matching the order of the first three
 * fields here. It compares that length with the whole buffer, so MsgLength as read there counts
 * the entire frame, header included.
 */
using System;
namespace Com.Zenvelin.AppInteraction.Interaction.Net.NetMsgModel
{

    /// <summary>
    /// 网络消息协议
    /// </summary>
    public class NetMainMsg
    {
        //占位符                                                     1
        public byte Placeholder = 0x23;  // #

        //版本                                                       1 
        public byte Version { get; set; }  //版本号

        //长度                                                       4

        public int MsgLength { get; set; }  //消息长度

        //消息类型                                                        4

        public MsgType MessageType { get; set; }  //消息类型

        //主体表示协议                                                 2
        public BodyProtocol MsgBodyProtocol { get; set; }  //主题表示协议 

        //消息ID                                                     4           
        public int MsgID { get; set; }  //业务类型

        //请求ID                                                    10
        public long RequestID { get; set; }  //请求ID

        //安全校验类型                                                2
        public SecurityType NetSecurityType { get; set; }  //消息安全校验类型

        //来源                                                     10
        public long Form { get; set; }  //消息发送方

        //目标                                                    10
        public long To { get; set; }  //消息目标方

        //分片数量                                                    4
        public int SliceCount { get; set; }  //分片数量        

        //当前分片下标                                                4
        public int SliceIndex { get; set; }  //当前分片下标  

        //消息主体数据                                              不定
        public byte[] Body { get; set; }  //主体数据

        /// <summary>
        /// 深拷贝
        /// </summary>
        /// <returns></returns>
        public NetMainMsg Clone()
        {
            // Builds a new instance with all thirteen members assigned from this one; Placeholder
            // is assigned too, so a changed marker byte carries over instead of falling back to
            // 0x23.
            return new NetMainMsg()
            {
                Placeholder = this.Placeholder,
                Version = this.Version,
                MsgLength = this.MsgLength,
                MessageType = this.MessageType,
                MsgBodyProtocol = this.MsgBodyProtocol,
                MsgID = this.MsgID,
                RequestID = this.RequestID,
                NetSecurityType = this.NetSecurityType,
                Form = this.Form,
                To = this.To,
                SliceCount = this.SliceCount,
                SliceIndex = this.SliceIndex,
                Body = this.Body
            };
        }
    }
}
