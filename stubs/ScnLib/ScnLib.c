/*
 * Stand-in for the maker's native screen-recorder library that GalvaDor.SDK binds to. It does no
 * capture, encoding or dialogs: it keeps the state the program sets per layout context (-1 global,
 * 0 to 3 blocks), saves and loads it, keeps the log, and tracks the recording state and time.
 * Strings are UTF-16. Build: gcc -shared -fPIC -o libScnLib.so ScnLib.c (on Windows as ScnLib.dll).
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#ifdef _WIN32
#include <wchar.h>
#define API __declspec(dllexport)
#define CALL __stdcall
#define SEP "\\"
#else
#define API __attribute__((visibility("default")))
#define CALL
#define SEP "/"
#endif

typedef uint16_t wch;
#define PATH_LEN 260

/* What one context keeps, and what the settings file holds. */
typedef struct {
    wch videoPath[PATH_LEN];
    int webcamDevice;
    int position, marginX, marginY;
    int viewWidth, viewHeight;
    int recordWebcamOnly;
} Block;

static Block blocks[5];
static void *previewWnd[5];
static int previewOn[5];
static int context = -1;
static wch logPath[PATH_LEN];
static wch recordedPath[PATH_LEN];
static int regionWidth = 1920, regionHeight = 1080;
static void *captureWnd;
static int showRegionFrame;
static int recording, paused;
static time_t runningSince;
static long elapsed;

#define CUR (blocks[context + 1])

static void wcopy(wch *to, const wch *from)
{
    size_t n = 0;
    while (from && from[n] && n < PATH_LEN - 1) {
        to[n] = from[n];
        n++;
    }
    to[n] = 0;
}

static size_t wlen(const wch *s)
{
    size_t n = 0;
    while (s[n])
        n++;
    return n;
}

static void append(wch *to, const char *ascii)
{
    size_t n = wlen(to);
    while (*ascii && n < PATH_LEN - 1)
        to[n++] = (wch)*ascii++;
    to[n] = 0;
}

/* Opens a file by a UTF-16 path: directly on Windows, through UTF-8 elsewhere. */
static FILE *wopen(const wch *path, const char *mode)
{
#ifdef _WIN32
    wchar_t wmode[4] = {0};
    for (int i = 0; mode[i] && i < 3; i++)
        wmode[i] = mode[i];
    return _wfopen((const wchar_t *)path, wmode);
#else
    char utf8[PATH_LEN * 4];
    size_t o = 0;
    for (size_t i = 0; path[i]; i++) {
        uint32_t c = path[i];
        if (c >= 0xD800 && c < 0xDC00 && path[i + 1] >= 0xDC00 && path[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (path[++i] - 0xDC00);
        if (c < 0x80) {
            utf8[o++] = (char)c;
        } else if (c < 0x800) {
            utf8[o++] = (char)(0xC0 | c >> 6);
            utf8[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            utf8[o++] = (char)(0xE0 | c >> 12);
            utf8[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            utf8[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            utf8[o++] = (char)(0xF0 | c >> 18);
            utf8[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            utf8[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            utf8[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    utf8[o] = 0;
    return fopen(utf8, mode);
#endif
}

/* The user's home folder followed by a separator; HOME's bytes are taken as UTF-8. */
static void homeDir(wch *to)
{
    size_t n = 0;
#ifdef _WIN32
    const wchar_t *home = _wgetenv(L"USERPROFILE");
    while (home && home[n] && n < PATH_LEN - 2) {
        to[n] = (wch)home[n];
        n++;
    }
#else
    const unsigned char *home = (const unsigned char *)getenv("HOME");
    while (home && *home && n < PATH_LEN - 3) {
        uint32_t c = *home++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        while (more-- && (*home & 0xC0) == 0x80)
            c = c << 6 | (*home++ & 0x3F);
        if (c >= 0x10000) {
            to[n++] = (wch)(0xD800 + ((c - 0x10000) >> 10));
            c = 0xDC00 + (c & 0x3FF);
        }
        to[n++] = (wch)c;
    }
#endif
    to[n] = 0;
    append(to, SEP);
}

/* The settings file lies in the home folder, named from the subkey with its separators as '_'. */
static FILE *openSettings(const wch *subKey, const char *mode)
{
    wch path[PATH_LEN];
    homeDir(path);
    size_t n = wlen(path);
    for (size_t i = 0; subKey[i] && n < PATH_LEN - 5; i++)
        path[n++] = (subKey[i] == '\\' || subKey[i] == '/') ? '_' : subKey[i];
    path[n] = 0;
    append(path, ".dat");
    return wopen(path, mode);
}

API void CALL ScnLib_SetLogPathW(const wch *path, int flag)
{
    (void)flag;
    wcopy(logPath, path);
}

API void CALL ScnLib_GetLogPathW(wch *path)
{
    wcopy(path, logPath);
}

API void CALL ScnLib_InitializeW(const wch *arg)
{
    (void)arg;
    memset(blocks, 0, sizeof blocks);
    for (int i = 0; i < 5; i++) {
        blocks[i].webcamDevice = -1;
        previewWnd[i] = NULL;
        previewOn[i] = 0;
    }
    homeDir(blocks[1].videoPath);
    append(blocks[1].videoPath, "Videos" SEP "ScreenWebcams.mp4");
    context = -1;
}

API void CALL ScnLib_LoadSettingsW(void *hKey, const wch *subKey)
{
    (void)hKey;
    Block loaded[5];
    FILE *f = openSettings(subKey, "rb");
    if (!f)
        return;
    if (fread(loaded, sizeof loaded, 1, f) == 1)
        memcpy(blocks, loaded, sizeof blocks);
    fclose(f);
}

API void CALL ScnLib_SaveSettingsW(void *hKey, const wch *subKey)
{
    (void)hKey;
    FILE *f = openSettings(subKey, "wb");
    if (!f)
        return;
    fwrite(blocks, sizeof blocks, 1, f);
    fclose(f);
}

API int CALL ScnLib_SetLayoutContext(int next)
{
    int previous = context;
    if (next >= -1 && next <= 3)
        context = next;
    return previous;
}

API int CALL ScnLib_GetLayoutContext(void)
{
    return context;
}

API void CALL ScnLib_GetVideoPathW(wch *path, int recorded)
{
    wcopy(path, recorded && recordedPath[0] ? recordedPath : CUR.videoPath);
}

API void CALL ScnLib_SetVideoPathW(const wch *path)
{
    wcopy(CUR.videoPath, path);
}

API void CALL ScnLib_PreviewVideo(int enable, void *hwnd, int flag, unsigned int value)
{
    (void)flag;
    (void)value;
    previewOn[context + 1] = enable;
    previewWnd[context + 1] = hwnd;
}

API void CALL ScnLib_PreviewWebcam(int enable, void *hwnd, int flag, unsigned int value)
{
    ScnLib_PreviewVideo(enable, hwnd, flag, value);
}

API void CALL ScnLib_ShowCaptureRegionFrame(int show)
{
    showRegionFrame = show;
}

API void CALL ScnLib_GetWebcamPosition(int *position, int *marginX, int *marginY)
{
    *position = CUR.position;
    *marginX = CUR.marginX;
    *marginY = CUR.marginY;
}

API void CALL ScnLib_SetWebcamPosition(int position, int marginX, int marginY)
{
    CUR.position = position;
    CUR.marginX = marginX;
    CUR.marginY = marginY;
}

API void CALL ScnLib_SetWebcamViewSize(int width, int height)
{
    CUR.viewWidth = width;
    CUR.viewHeight = height;
}

API void CALL ScnLib_GetVideoResolution(int *width, int *height)
{
    *width = regionWidth;
    *height = regionHeight;
}

API int CALL ScnLib_IsRecordWebcamOnly(void)
{
    return CUR.recordWebcamOnly;
}

API int CALL ScnLib_GetSelectedWebcamDevice(void)
{
    return CUR.webcamDevice;
}

API void CALL ScnLib_SelectWebcamDevice(int device)
{
    CUR.webcamDevice = device;
}

/* The stand-in has no settings dialog. */
API void CALL ScnLib_ConfigureSettings(void *owner)
{
    (void)owner;
}

/* Records to the global context's path; with none, the reason goes to the log. */
API int CALL ScnLib_StartRecording(void)
{
    if (!blocks[0].videoPath[0]) {
        FILE *log = logPath[0] ? wopen(logPath, "a") : NULL;
        if (log) {
            fputs("StartRecording failed: no output video path is set.\n", log);
            fclose(log);
        }
        return 0;
    }
    wcopy(recordedPath, blocks[0].videoPath);
    recording = 1;
    paused = 0;
    elapsed = 0;
    runningSince = time(NULL);
    return 1;
}

API void CALL ScnLib_PauseRecording(void)
{
    if (recording && !paused) {
        elapsed += (long)(time(NULL) - runningSince);
        paused = 1;
    }
}

/* Stopping banks the running time as a pause does. */
API void CALL ScnLib_StopRecording(void)
{
    ScnLib_PauseRecording();
    recording = paused = 0;
}

API void CALL ScnLib_Uninitialize(void)
{
    ScnLib_StopRecording();
}

API void CALL ScnLib_ResumeRecording(void)
{
    if (recording && paused) {
        runningSince = time(NULL);
        paused = 0;
    }
}

API int CALL ScnLib_IsRecording(void)
{
    return recording;
}

API int CALL ScnLib_IsPaused(void)
{
    return paused;
}

API void CALL ScnLib_GetRecTimeW(wch *text)
{
    long seconds = elapsed + (recording && !paused ? (long)(time(NULL) - runningSince) : 0);
    char ascii[32];
    snprintf(ascii, sizeof ascii, "%02ld:%02ld:%02ld", seconds / 3600, seconds / 60 % 60, seconds % 60);
    text[0] = 0;
    append(text, ascii);
}

/* The stand-in has no region picker, so nothing is ever chosen. */
API int CALL ScnLib_SelectCaptureRegionW(int *left, int *top, int *right, int *bottom, void **hwnd, const wch *text)
{
    (void)left;
    (void)top;
    (void)right;
    (void)bottom;
    (void)hwnd;
    (void)text;
    return 0;
}

API void CALL ScnLib_SetCaptureRegion(int left, int top, int right, int bottom)
{
    regionWidth = right - left;
    regionHeight = bottom - top;
}

API void CALL ScnLib_SetCaptureWnd(void *hwnd, int flag)
{
    (void)flag;
    captureWnd = hwnd;
}
