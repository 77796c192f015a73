/*
 * Stand-in for the native renderer mhRenderCore.dll that GarvoNia's WallpaperRenderInterface
 * imports. It keeps a handle and its state, and renders nothing.
 * Windows (64-bit, beside GarvoNia.exe): x86_64-w64-mingw32-gcc -shared -o mhRenderCore.dll mhRenderCore.c
 * Here: gcc -shared -fPIC -o libmhRenderCore.so mhRenderCore.c
 */
#include <stdlib.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#define CALL __cdecl
#else
#define EXPORT __attribute__((visibility("default")))
#define CALL
#endif

typedef struct wallpaper
{
	int paused;
	int has_resource;
} wallpaper;

EXPORT void *CALL wallpaper_create(void)
{
	return calloc(1, sizeof(wallpaper));
}

EXPORT void CALL wallpaper_destroy(void *instance)
{
	free(instance);
}

/* path: the UTF-8 bytes of the video or folder to show, with no NUL at the end, so it is not read; 0 for a live handle. */
EXPORT int CALL wallpaper_set_resource(void *instance, const char *path)
{
	if (instance == NULL || path == NULL)
		return -1;
	((wallpaper *)instance)->has_resource = 1;
	return 0;
}

/* value arrives as a 4-byte BOOL, the default marshalling of a C# bool. */
EXPORT int CALL wallpaper_set_paused(void *instance, int value)
{
	if (instance == NULL)
		return -1;
	((wallpaper *)instance)->paused = value != 0;
	return 0;
}
