/*
 * Stand-in for User32.dll on Linux: only DestroyIcon, as src/Utils/SystemIconManager.cs calls it
 * for the icons that the Shell32.dll stand-in (Shell32.c) hands out. Built to libUser32.so, which
 * Mono finds for [DllImport("User32.dll")].
 *
 * Under Mono an HICON is a libgdiplus image, so destroying it is GdipDisposeImage.
 */
#include <dlfcn.h>
#include <stddef.h>
#include <stdint.h>

int32_t DestroyIcon(void *hIcon)
{
    static int (*GdipDisposeImage)(void *);
    if (!hIcon) return 0;
    if (!GdipDisposeImage) {
        void *lib = dlopen("libgdiplus.so.0", RTLD_NOW | RTLD_GLOBAL);
        if (!lib) lib = dlopen("libgdiplus.so", RTLD_NOW | RTLD_GLOBAL);
        if (lib) GdipDisposeImage = (int (*)(void *))dlsym(lib, "GdipDisposeImage");
        if (!GdipDisposeImage) return 0;
    }
    return GdipDisposeImage(hIcon) == 0 ? 1 : 0;
}
