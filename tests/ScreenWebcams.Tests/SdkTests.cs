/*
 * Calls the static SDK bindings against the native library and checks three things: strings
 * round-trip through UTF-16 StringBuilder buffers, ref arguments come back filled, and recording
 * moves from stopped to recording, paused and back. Each test first sets the layout context it
 * needs, because the library keeps that context between calls. xunit builds a new instance for
 * every test, so the constructor's initialize call runs before each one. The last test checks only
 * the marshalled LOGFONT layout and makes no library call.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using GalvaDor;
using Xunit;

namespace ScreenWebcams.Tests
{
    /// <summary>
    /// Calls GalvaDor.SDK as the main window does, on the stand-in library. The library's state is
    /// shared, so these tests stay in one class, which xunit runs one test at a time.
    /// </summary>
    public class SdkTests
    {
        public SdkTests()
        {
            SDK.ScnLib_InitializeW("");
        }

        [Fact]
        public void VideoPathIsKeptPerContextAndTheContextIsRestored()
        {
            SDK.ScnLib_SetLayoutContext(-1);
            // Forcing -1 first makes the returned previous context known, whatever an earlier test
            // left current.
            int previous = SDK.ScnLib_SetLayoutContext(0);
            Assert.Equal(-1, previous);

            StringBuilder defaultPath = new StringBuilder(260);
            SDK.ScnLib_GetVideoPathW(defaultPath, false);
            Assert.NotEqual("", defaultPath.ToString());

            // The folder name holds accented, CJK and above-U+FFFF characters, so an exact match
            // on read-back shows that CharSet.Unicode passes surrogate pairs intact both ways.
            string path = Path.Combine(Path.GetTempPath(), "Vidéos 录像 \U0001F3A5", "clip.mp4");
            SDK.ScnLib_SetVideoPathW(path);
            SDK.ScnLib_SetLayoutContext(1);
            SDK.ScnLib_SetVideoPathW("other.mp4");

            // Getting 1 back and then reading the first path shows that context 1's write left
            // context 0's path untouched.
            Assert.Equal(1, SDK.ScnLib_SetLayoutContext(0));
            StringBuilder read = new StringBuilder(260);
            SDK.ScnLib_GetVideoPathW(read, false);
            Assert.Equal(path, read.ToString());

            SDK.ScnLib_SetLayoutContext(previous);
            Assert.Equal(-1, SDK.ScnLib_GetLayoutContext());
            StringBuilder global = new StringBuilder(260);
            SDK.ScnLib_GetVideoPathW(global, false);
            // The global context reads empty here, so paths set in blocks 0 and 1 do not show
            // through to it.
            Assert.Equal("", global.ToString());
        }

        [Fact]
        public void RefArgumentsComeBackFromTheLibrary()
        {
            SDK.ScnLib_SetLayoutContext(2);
            // A negative horizontal margin is accepted and returned unchanged.
            SDK.ScnLib_SetWebcamPosition(7, -480, 0);
            int position = 0;
            int marginX = 0;
            int marginY = 0;
            SDK.ScnLib_GetWebcamPosition(ref position, ref marginX, ref marginY);
            Assert.Equal((7, -480, 0), (position, marginX, marginY));
            Assert.Equal(-1, SDK.ScnLib_GetSelectedWebcamDevice());

            SDK.ScnLib_SetLayoutContext(-1);
            // The video resolution follows the region's size: 1124 - 100 = 1024 and 818 - 50 =
            // 768.
            SDK.ScnLib_SetCaptureRegion(100, 50, 1124, 818);
            int width = 0;
            int height = 0;
            SDK.ScnLib_GetVideoResolution(ref width, ref height);
            Assert.Equal((1024, 768), (width, height));
        }

        [Fact]
        public void RecordingStartsOnlyWithAPathAndPausesAndResumes()
        {
            string log = Path.Combine(Path.GetTempPath(), "ScreenWebcams.Tests.log.txt");
            // File.Delete does nothing when the file is absent, and it keeps an old log from
            // passing the non-empty check below.
            File.Delete(log);
            SDK.ScnLib_SetLogPathW(log, true);
            StringBuilder logPath = new StringBuilder(260);
            SDK.ScnLib_GetLogPathW(logPath);
            Assert.Equal(log, logPath.ToString());

            SDK.ScnLib_SetLayoutContext(-1);
            SDK.ScnLib_SetVideoPathW("");
            Assert.False(SDK.ScnLib_StartRecording());
            Assert.False(SDK.ScnLib_IsRecording());
            Assert.NotEqual("", File.ReadAllText(log));

            string video = Path.Combine(Path.GetTempPath(), "recorded.mp4");
            SDK.ScnLib_SetVideoPathW(video);
            Assert.True(SDK.ScnLib_StartRecording());
            Assert.True(SDK.ScnLib_IsRecording());
            Assert.False(SDK.ScnLib_IsPaused());

            SDK.ScnLib_PauseRecording();
            Assert.True(SDK.ScnLib_IsPaused());
            // Capacity 11 is more than the 9 characters the time text needs.
            StringBuilder recTime = new StringBuilder(11);
            SDK.ScnLib_GetRecTimeW(recTime);
            // The pattern accepts up to 9 seconds of elapsed recording.
            Assert.Matches("^00:00:0[0-9]$", recTime.ToString());

            SDK.ScnLib_ResumeRecording();
            Assert.False(SDK.ScnLib_IsPaused());
            SDK.ScnLib_StopRecording();
            Assert.False(SDK.ScnLib_IsRecording());
            StringBuilder recorded = new StringBuilder(260);
            // Passing true reads the path of the finished recording rather than the configured
            // one.
            SDK.ScnLib_GetVideoPathW(recorded, true);
            Assert.Equal(video, recorded.ToString());
        }

        [Fact]
        public void LogFontKeepsTheNativeLayout()
        {
            // The face name takes up 92 - 28 = 64 bytes, room for 32 UTF-16 characters.
            Assert.Equal(92, Marshal.SizeOf(typeof(LOGFONT)));
            Assert.Equal(28, (int)Marshal.OffsetOf(typeof(LOGFONT), "lfFaceName"));

            IntPtr native = Marshal.AllocHGlobal(92);
            try
            {
                // fDeleteOld is false because the freshly allocated block holds no earlier
                // structure to free.
                Marshal.StructureToPtr(new LOGFONT { lfHeight = -12, lfFaceName = "Segoe UI" }, native, false);
                Assert.Equal(-12, Marshal.ReadInt32(native));
                Assert.Equal("Segoe UI", Marshal.PtrToStringUni(native + 28));
            }
            finally
            {
                Marshal.FreeHGlobal(native);
            }
        }
    }
}
