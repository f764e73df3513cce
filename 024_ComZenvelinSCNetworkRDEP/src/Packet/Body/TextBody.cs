namespace Com.Zenvelin.SC.Network.RDEP.Packet.Body {
    /// <summary>
    /// 文本包的包体，按Settings.DefaultEncoding编码
    /// </summary>
    public class TextBody : PacketBody {

        public TextBody() { }

        public TextBody(string text) {
            this.Text = text;
        }

        /// <summary>
        /// 获得或设置包体的文本
        /// </summary>
        public string Text {
            get { return this.bytes == null ? null : Settings.DefaultEncoding.GetString(this.bytes); }
            set { this.bytes = value == null ? null : Settings.DefaultEncoding.GetBytes(value); }
        }

        public override string ToString() {
            return this.Text;
        }
    }
}
