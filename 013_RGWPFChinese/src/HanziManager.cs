using System.Collections.Generic;
using System.Windows.Media;

namespace RG.WPF.Chinese
{
    /// <summary>
    /// State the Hanzi cards share: the one player that reads pinyin aloud and its queue of audio
    /// files (played one after another), and whether the cards run inside the PowerPoint
    /// companion (there the phrase look-up runs on the calling thread).
    /// </summary>
    public static class HanziManager
    {
        private static MediaPlayer mediaPlayer;

        public static bool IsPPT { get; set; }

        public static Queue<string> PlayList { get; } = new Queue<string>();

        /// <summary>
        /// When one file ends the next queued one plays.
        /// </summary>
        public static MediaPlayer MediaPlayer
        {
            get { return mediaPlayer; }
            set
            {
                if (mediaPlayer != null)
                {
                    mediaPlayer.MediaEnded -= PlayNext;
                }
                mediaPlayer = value;
                if (mediaPlayer != null)
                {
                    mediaPlayer.MediaEnded += PlayNext;
                }
            }
        }

        private static void PlayNext(object sender, System.EventArgs e)
        {
            if (PlayList.Count > 0)
            {
                mediaPlayer.Open(new System.Uri(PlayList.Dequeue()));
                mediaPlayer.Play();
            }
        }
    }
}
