using System.Collections.Generic;

namespace RG.WPF.Chinese.Model
{
    /// <summary>
    /// One character of the Hanzi card: its readings and radical (table CharacterInfo), its
    /// strokes (table Strokes: outline paths and median points, in a 1024 × 1024 box, in writing
    /// order), the reading shown and how far the stroke-order animation has got. It is saved in
    /// the card's JSON.
    /// </summary>
    public class CharacterInfo
    {
        public string Character { get; set; }

        /// <summary>
        /// The row id in the character database (the id of its Strokes row too).
        /// </summary>
        public int LocalId { get; set; }

        public string Radical { get; set; }

        public List<PinyinInfo> Pinyins { get; set; }

        /// <summary>
        /// The outline of each stroke as path markup ("M x y L ... Z").
        /// </summary>
        public List<string> Strokes { get; set; }

        /// <summary>
        /// The centre line of each stroke as points [[x, y], ...], in the direction it is written.
        /// </summary>
        public List<double[,]> Medians { get; set; }

        /// <summary>
        /// Animation state by stroke order.
        /// </summary>
        public Dictionary<int, AnimationInfo> Animations { get; set; } = new Dictionary<int, AnimationInfo>();

        /// <summary>
        /// The reading the card shows (tone-marked pinyin).
        /// </summary>
        public string SelectedPinyin { get; set; }
    }
}
