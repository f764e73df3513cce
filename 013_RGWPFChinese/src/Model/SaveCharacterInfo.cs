using System.Collections.Generic;

namespace RG.WPF.Chinese.Model
{
    /// <summary>
    /// The saved Hanzi card: its id, the snapshot image and its characters.
    /// </summary>
    public class SaveCharacterInfo
    {
        public string Id { get; set; }

        public string Path { get; set; }

        public List<CharacterInfo> Characters { get; set; } = new List<CharacterInfo>();
    }
}
