namespace Com.Zenvelin.MateAddin.Interaction.WebInteraction.Model
{
    /// <summary>
    /// A picture of the user's cloud files as the whiteboard adds it: its size in pixels.
    /// </summary>
    public class CloudImgModel
    {
        public double Width { get; set; }

        public double Height { get; set; }
    }
}
