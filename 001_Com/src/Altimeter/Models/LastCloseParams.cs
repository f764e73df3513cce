/*
 * Holds the state kept when the app closes (a device ID, a last page index and two page-keyed
 * maps) and moves it to and from a JSON file. Save serializes GlobalProperty.Instance.LastParams
 * to a file. Load reads a file back into a new instance and returns it, rather than filling the
 * object it is called on.
 */
using Com.Zenvelin.AppInteraction.Dictionaries;
using Com.Zenvelin.AppInteraction.Models;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Altimeter.Models
{
    /// <summary>
    /// OptIn means only members marked [JsonProperty] are written to or read from the JSON, so the
    /// private backing fields are skipped.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LastCloseParams
    {
        private Dictionary<int, PageTransform> photoTransforms;
        private Dictionary<int, string> photoMap;

        [JsonProperty]
        public string CamDeviceID { get; set; }

        [JsonProperty]
        public int LastPageIndex { get; set; }

        [JsonProperty]
        public Dictionary<int, PageTransform> PhotoTransforms
        {
            get
            {
                // The dictionary is created on first read, so this getter never returns null, even
                // after the setter has assigned null.
                if (photoTransforms == null)
                {
                    photoTransforms = new Dictionary<int, PageTransform>();
                }
                return photoTransforms;
            }

            set { photoTransforms = value; }
        }

        [JsonProperty]
        public Dictionary<int, string> PhotoMap
        {
            get
            {
                if (photoMap == null)
                {
                    photoMap = new Dictionary<int, string>();
                }
                return photoMap;
            }

            set { photoMap = value; }
        }

        public void Save(string fileName = null)
        {
            string path = fileName;
            // A null or empty name falls back to Constants.ParameterRecord, so calling Save() with
            // no argument writes the default record.
            if (string.IsNullOrEmpty(path))
            {
                path = Constants.ParameterRecord;
            }
            string parametersString = JsonConvert.SerializeObject(GlobalProperty.Instance.LastParams);
            FileUtil.WriteFile(path, parametersString, (Encoding)null);
        }
        public LastCloseParams Load(string fileName = null)
        {
            // Unlike Save, Load has no default path: a null or empty name, or a file that does not
            // exist, returns null, so callers must check for it.
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }
            if (!File.Exists(fileName))
            {
                return null;
            }
            using (FileStream file = new FileStream(fileName, FileMode.Open))
            {
                using (StreamReader stream = new StreamReader(file))
                {
                    LastCloseParams parameter;
                    string content = stream.ReadToEnd();
                    parameter = JsonConvert.DeserializeObject<LastCloseParams>(content);
                    return parameter;
                }
            }
        }
    }
}
