/*
 * Binds the native screen-recorder library with static calls. Functions ending in W take and fill
 * UTF-16 strings; a StringBuilder is filled up to its capacity, and handles pass as IntPtr.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace GalvaDor
{
    public static class SDK
    {
        /// <summary>
        /// The native library every call goes to: ScnLib.dll on Windows, libScnLib.so elsewhere.
        /// </summary>
        public const string DLL = "ScnLib";

        [DllImport(DLL, CharSet = CharSet.Unicode)]
        public static extern void ScnLib_SetLogPathW(string logPath, bool flag);
        [DllImport(DLL, CharSet = CharSet.Unicode)]
        public static extern void ScnLib_GetLogPathW(StringBuilder logPath);
        [DllImport(DLL, CharSet = CharSet.Unicode)]
        public static extern void ScnLib_InitializeW(string arg);
        [DllImport(DLL)]
        public static extern void ScnLib_Uninitialize();
        [DllImport(DLL, CharSet = CharSet.Unicode)]
        public static extern void ScnLib_LoadSettingsW(IntPtr hKey, string subKey);
        [DllImport(DLL, CharSet = CharSet.Unicode)]
        public static extern void ScnLib_SaveSettingsW(IntPtr hKey, string subKey);

        /// <summary>
        /// Makes a context current (-1 global, 0 to 3 blocks) and returns the one it replaced.
        /// </summary>
        [DllImport(DLL)]
        public static extern int ScnLib_SetLayoutContext(int context);
        [DllImport(DLL)]
        public static extern int ScnLib_GetLayoutContext();

        [DllImport(DLL, CharSet = CharSet.Unicode)]
        public static extern void ScnLib_GetVideoPathW(StringBuilder videoPath, bool recorded);
        [DllImport(DLL, CharSet = CharSet.Unicode)]
        public static extern void ScnLib_SetVideoPathW(string videoPath);
        [DllImport(DLL)]
        public static extern void ScnLib_PreviewVideo(bool enable, IntPtr hwnd, bool flag, uint value);
        [DllImport(DLL)]
        public static extern void ScnLib_PreviewWebcam(bool enable, IntPtr hwnd, bool flag, uint value);
        [DllImport(DLL)]
        public static extern void ScnLib_ShowCaptureRegionFrame(bool show);
        [DllImport(DLL)]
        public static extern void ScnLib_GetWebcamPosition(ref int position, ref int marginX, ref int marginY);
        [DllImport(DLL)]
        public static extern void ScnLib_SetWebcamPosition(int position, int marginX, int marginY);
        [DllImport(DLL)]
        public static extern void ScnLib_SetWebcamViewSize(int width, int height);
        [DllImport(DLL)]
        public static extern void ScnLib_GetVideoResolution(ref int width, ref int height);
        [DllImport(DLL)]
        public static extern bool ScnLib_IsRecordWebcamOnly();
        [DllImport(DLL)]
        public static extern int ScnLib_GetSelectedWebcamDevice();
        /// <summary>
        /// -1 selects no device, which stops the webcam.
        /// </summary>
        [DllImport(DLL)]
        public static extern void ScnLib_SelectWebcamDevice(int device);
        [DllImport(DLL)]
        public static extern void ScnLib_ConfigureSettings(IntPtr hwndOwner);

        [DllImport(DLL)]
        public static extern bool ScnLib_StartRecording();
        [DllImport(DLL)]
        public static extern void ScnLib_StopRecording();
        [DllImport(DLL)]
        public static extern void ScnLib_PauseRecording();
        [DllImport(DLL)]
        public static extern void ScnLib_ResumeRecording();
        [DllImport(DLL)]
        public static extern bool ScnLib_IsRecording();
        [DllImport(DLL)]
        public static extern bool ScnLib_IsPaused();
        /// <summary>
        /// Fills hh:mm:ss, so the buffer needs room for 9 characters.
        /// </summary>
        [DllImport(DLL, CharSet = CharSet.Unicode)]
        public static extern void ScnLib_GetRecTimeW(StringBuilder recTime);

        [DllImport(DLL, CharSet = CharSet.Unicode)]
        public static extern bool ScnLib_SelectCaptureRegionW(ref int left, ref int top, ref int right, ref int bottom, ref IntPtr hwnd, string text);
        [DllImport(DLL)]
        public static extern void ScnLib_SetCaptureRegion(int left, int top, int right, int bottom);
        [DllImport(DLL)]
        public static extern void ScnLib_SetCaptureWnd(IntPtr hwnd, bool flag);
    }
}
