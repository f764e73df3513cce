namespace RG.WPF.Chinese.Model
{
    /// <summary>
    /// The animation state of one stroke: its place in the writing order and whether it is drawn.
    /// </summary>
    public class AnimationInfo
    {
        public int Order { get; set; }

        public bool IsCompleted { get; set; }
    }
}
