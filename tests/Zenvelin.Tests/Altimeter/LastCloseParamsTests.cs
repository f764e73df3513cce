/*
 * Checks that a LastCloseParams session comes back unchanged after a save to a JSON file and a
 * load from it, and how a save with no file name behaves. Each test points Constants.BaseFolder at
 * a fresh temp folder, which the constructor creates and Dispose removes after putting the old
 * base folder back. The BaseFolder collection runs these classes one after another because they
 * all change that shared static.
 */
using System;
using System.IO;
using Altimeter.Models;
using Com.Zenvelin.AppInteraction.Dictionaries;
using Com.Zenvelin.AppInteraction.Models;
using Com.Zenvelin.Constant;
using Xunit;

namespace Zenvelin.Tests.Altimeter
{
    [Collection("BaseFolder")]
    public class LastCloseParamsTests : IDisposable
    {
        private readonly string oldBase = Constants.BaseFolder;
        private readonly string folder = Path.Combine(Path.GetTempPath(), "zv-altimeter-" + Guid.NewGuid().ToString("N"));

        public LastCloseParamsTests()
        {
            Directory.CreateDirectory(folder);
            Constants.BaseFolder = folder;
        }

        public void Dispose()
        {
            // The base folder is restored before the folder is deleted, so later tests never see a
            // base folder that no longer exists.
            Constants.BaseFolder = oldBase;
            Directory.Delete(folder, true);
        }

        [Fact]
        public void TheSessionIsSavedAndLoadedBack()
        {
            // The id holds backslashes and a '?', so the round trip also checks that these come
            // back through escaping.
            var session = new LastCloseParams { CamDeviceID = "\\\\?\\usb#vid_1234", LastPageIndex = 2 };
            session.PhotoMap[1] = Path.Combine(folder, "Temp_a.jpeg");
            session.PhotoMap[2] = Path.Combine(folder, "Temp_b.jpeg");
            // Only page 2 gets a transform. The negative margins and a matrix with only some
            // members set check that signs and unset members come back equal.
            session.PhotoTransforms[2] = new PageTransform
            {
                Scale = 1.5,
                RotateAngle = 90,
                Margin = new PageMargin { Left = 12, Top = -8, Right = -12, Bottom = 8 },
                CurMatrix = new PageMatrix { M11 = 2, M22 = 2, OffsetX = 30 }
            };
            string file = Path.Combine(folder, "session.json");
            // what the camera window saves on closing: the session it keeps in GlobalProperty
            GlobalProperty.Instance.LastParams = session;

            session.Save(file);
            // Load is called on a fresh instance, and its return value is what gets checked.
            LastCloseParams loaded = new LastCloseParams().Load(file);

            Assert.Equal("\\\\?\\usb#vid_1234", loaded.CamDeviceID);
            Assert.Equal(2, loaded.LastPageIndex);
            Assert.Equal(session.PhotoMap, loaded.PhotoMap);
            PageTransform page = loaded.PhotoTransforms[2];
            Assert.Equal(1.5, page.Scale);
            Assert.Equal(90, page.RotateAngle);
            Assert.Equal(session.PhotoTransforms[2].Margin, page.Margin);
            Assert.Equal(session.PhotoTransforms[2].CurMatrix, page.CurMatrix);
        }

        [Fact]
        public void WithNoFileNameItIsSavedAsTheParameterRecordWhichLoadDoesNotReadByItself()
        {
            GlobalProperty.Instance.LastParams = new LastCloseParams { LastPageIndex = 3 };
            GlobalProperty.Instance.LastParams.Save();

            // Save() with no argument writes to Constants.ParameterRecord. Only an explicit Load
            // of that path reads it back. The parameterless Load returns null, and so does a Load
            // of a path with no file.
            Assert.Equal(3, new LastCloseParams().Load(Constants.ParameterRecord).LastPageIndex);
            Assert.Null(new LastCloseParams().Load());
            Assert.Null(new LastCloseParams().Load(Path.Combine(folder, "missing.json")));
        }
    }
}
