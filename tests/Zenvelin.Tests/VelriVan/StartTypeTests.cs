using System;
using Com.Zenvelin.Constant;
using Xunit;

namespace Zenvelin.Tests.VelriVan
{
    public class StartTypeTests
    {
        // as App.ParseArgs and OnStartupNextInstance read the first argument
        private static StartType Parse(string arg)
        {
            Assert.True(Enum.TryParse(arg, out StartType type));
            return type;
        }

        [Fact]
        public void ArgumentsOtherProgramsPassNameTheWindowsTheyWant()
        {
            // LoginMain's photo transfer passes "2" and waits for the whiteboard
            Assert.Equal(StartType.MatePC, Parse("2"));
            // the slide-show whiteboard's board button (006) passes the name
            Assert.Equal(StartType.MatePC, Parse(StartType.MinFileCache.ToString()));
            // LoginMain after a sign-out, and while a slide show plays, passes the number
            Assert.Equal(StartType.MainWindow, Parse(((int)StartType.PcDeskTop).ToString()));
            Assert.Equal(StartType.PPT, Parse(((int)StartType.PPTPlayIsOpen).ToString("d")));
            // a start with no argument while running: the whiteboard in screen mode, else the main window
            Assert.Equal(StartType.MatePC, StartType.Full);
            Assert.Equal(StartType.MainWindow, StartType.Main);
            // the crash restart's marker is none of them, and boot keeps its name
            Assert.Equal(StartType.RESTART, Parse("10"));
            Assert.Equal("boot", StartType.boot.ToString());
        }
    }
}
