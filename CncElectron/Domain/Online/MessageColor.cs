using System.Drawing;

namespace CncElectron.Domain.Online
{
    /// <summary>
    /// 消息的颜色
    /// </summary>
    public class MessageColor
    {
        /// <summary>
        /// All values are fixed at construction. Properties have private setters only.
        /// </summary>
        public MessageColor(string name, bool selectable, Color color, int colorId)
        {
            Name = name;
            Selectable = selectable;
            MsgColor = color;
            ColorId = colorId;
        }

        /// <summary>
        /// 颜色的名字
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 是否需要选择
        /// </summary>
        public bool Selectable
        {
            get; private set;
        }


        /// <summary>
        /// .Net 所支持的颜色类型
        /// </summary>
        public Color MsgColor { get; private set; }

        /// <summary>
        /// 系统中自定义的ID
        /// </summary>
        public int ColorId { get; private set; }
    }
}
