using System.Runtime.CompilerServices;
using Com.Zenvelin.Courseware.ViewModels;
using Xunit;

namespace Zenvelin.Tests.Courseware
{
    public class CoursewareModelTests
    {
        [Theory]
        [InlineData(500, "0.49KB")]
        [InlineData(1048576, "1.00MB")]
        [InlineData(1300000000, "1.21GB")]
        public void SizeIsShownInBinaryUnits(long size, string shown)
        {
            Assert.Equal(shown, CoursewareModel.CountSize(size));
        }

        /// <summary>
        /// Documents and pictures are previewed as pages, audio and video in the player: the
        /// kind a file has must be the preview the page switches on.
        /// </summary>
        [Theory]
        [InlineData(".pdf", SourceType.NotAV)]
        [InlineData(".png", SourceType.NotAV)]
        [InlineData(".zip", SourceType.NotAV)]
        [InlineData(".mp3", SourceType.Audio)]
        [InlineData(".mp4", SourceType.Video)]
        public void KindOfFileIsItsPreview(string ext, SourceType preview)
        {
            CoursewareModel model = NewModel();
            model.FileExt = ext;

            Assert.Equal(preview, model.ExtensionType);
        }

        /// <summary>
        /// A model without its constructor, which sets the WPF thumbnail image that the test host
        /// cannot load.
        /// </summary>
        internal static CoursewareModel NewModel()
        {
            return (CoursewareModel)RuntimeHelpers.GetUninitializedObject(typeof(CoursewareModel));
        }
    }
}
