/*
 * Declares the event kinds and display modes for character box controls, plus routed-event
 * arguments that carry the typed string, candidate characters and which kind of event occurred.
 */
using System.Collections.Generic;
using System.Windows;
using RG.WPF.Chinese.Model;

namespace RG.WPF.Chinese.Controls
{
    /// <summary>
    /// 0:Insert ，1：InsertRigth， 2:Backspace ，3:MoveLeft 4:MoveRigth
    /// </summary>
    public enum CharacterEventMode
    {
        /// <summary>
        /// The summary above covers only values 0 to 4; values 5 to 12 have no description.
        /// </summary>
        InsertLeft=0,
        InsertRigth = 1,
        Backspace = 2,
        MoveLeft = 3,
        MoveRight = 4,
        Deleting=5,
        DeletingBack=6,
        Selected=7,
        Speech=8,
        PlayAnimation=9,
        GotFocus=10,
        LostFocus=11,
        TextChanged=12,
    }

    public enum CharacterMode
    {
        Default = 0,
        HandWriting = 1,
        Show = 2,
        TextInput = 3,
        CloudAsync = 4,
        HandInked = 5,
        Recognize = 6,
        First = 7,
        Part = 8,
    }

    public class MultiInputMessages : RoutedEventArgs
    {
        /// <summary>
        /// Offset and selectIndex are public fields rather than properties, so binding cannot see
        /// them.
        /// </summary>
        public int Offset;
      
        public MultiInputMessages(RoutedEvent routedEvent, object source) :
        base(routedEvent, source) { }

        /// <summary>
        /// 输入的字符串
        /// </summary>
        public string InputString { get; set; }

        /// <summary>
        /// 备选文字
        /// </summary>
        public List<PinyinExact> exacts { get; set; }
        /// <summary>
        /// Starts at 0 until a handler sets it.
        /// </summary>
        public int selectIndex = 0;

      

      
        public CharacterEventMode EventMode { get; set; }

       
    }
}
