/*
 * Stand-in for Shell32.dll on Linux: only SHGetFileInfo, as src/Utils/SystemIconManager.cs calls it
 * (SHGFI_ICON with SHGFI_USEFILEATTRIBUTES, for a file name or a folder). Built to libShell32.so,
 * which Mono finds for [DllImport("Shell32.dll")].
 *
 * It hands back a blank (fully transparent) 16x16 icon for every request. Under Mono an HICON is a
 * libgdiplus image: Icon.FromHandle passes it to GdipCreateBitmapFromHICON, which copies it. So the
 * icon is made with libgdiplus (GdipCreateBitmapFromScan0 + GdipCreateHICONFromBitmap) and freed by
 * the User32.dll stand-in's DestroyIcon (GdipDisposeImage).
 */
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stddef.h>

/* the start of SHFILEINFO as the package declares it; the name fields behind it are not written */
typedef struct {
    void *hIcon;
    int32_t iIcon;
    uint32_t dwAttributes;
} SHFILEINFO_HEAD;

typedef struct {
    uint32_t GdiplusVersion;
    void *DebugEventCallback;
    int32_t SuppressBackgroundThread;
    int32_t SuppressExternalCodecs;
} GdiplusStartupInput;

#define SHGFI_ICON 0x100
#define PixelFormat32bppARGB 0x26200A

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int started;
static int (*GdiplusStartup)(uintptr_t *, const GdiplusStartupInput *, void *);
static int (*GdipCreateBitmapFromScan0)(int, int, int, int, void *, void **);
static int (*GdipCreateHICONFromBitmap)(void *, void **);
static int (*GdipDisposeImage)(void *);

/* libgdiplus (the library Mono's System.Drawing uses), started once; it refuses nothing when Mono
 * starts it again later. */
static int gdiplus_ready(void)
{
    if (!started) {
        void *lib = dlopen("libgdiplus.so.0", RTLD_NOW | RTLD_GLOBAL);
        if (!lib) lib = dlopen("libgdiplus.so", RTLD_NOW | RTLD_GLOBAL);
        if (!lib) return 0;
        GdiplusStartup = (int (*)(uintptr_t *, const GdiplusStartupInput *, void *))dlsym(lib, "GdiplusStartup");
        GdipCreateBitmapFromScan0 = (int (*)(int, int, int, int, void *, void **))dlsym(lib, "GdipCreateBitmapFromScan0");
        GdipCreateHICONFromBitmap = (int (*)(void *, void **))dlsym(lib, "GdipCreateHICONFromBitmap");
        GdipDisposeImage = (int (*)(void *))dlsym(lib, "GdipDisposeImage");
        if (!GdiplusStartup || !GdipCreateBitmapFromScan0 || !GdipCreateHICONFromBitmap || !GdipDisposeImage) return 0;
        uintptr_t token = 0;
        GdiplusStartupInput in = { 1, NULL, 0, 0 };
        if (GdiplusStartup(&token, &in, NULL) != 0) return 0;
        started = 1;
    }
    return 1;
}

void *SHGetFileInfo(const char *pszPath, uint32_t dwFileAttributes, SHFILEINFO_HEAD *psfi, uint32_t cbFileInfo, uint32_t uFlags)
{
    (void)pszPath;
    (void)dwFileAttributes;
    if (!psfi || cbFileInfo < sizeof(SHFILEINFO_HEAD)) return NULL;
    psfi->hIcon = NULL;
    psfi->iIcon = 0;
    psfi->dwAttributes = 0;
    if (!(uFlags & SHGFI_ICON)) return (void *)1;
    void *icon = NULL;
    pthread_mutex_lock(&lock);
    if (gdiplus_ready()) {
        void *bitmap = NULL;
        /* a NULL scan0 gives zeroed pixels: transparent */
        if (GdipCreateBitmapFromScan0(16, 16, 0, PixelFormat32bppARGB, NULL, &bitmap) == 0 && bitmap) {
            if (GdipCreateHICONFromBitmap(bitmap, &icon) != 0) icon = NULL;
            GdipDisposeImage(bitmap);
        }
    }
    pthread_mutex_unlock(&lock);
    psfi->hIcon = icon;
    return icon ? (void *)1 : NULL;
}
