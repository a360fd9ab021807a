/*
 * Stand-in for the Windows API that the project calls (user32, kernel32, shell32), so that
 * its code runs under Mono on Linux. Windows itself is not rebuilt: each function does the
 * plainest thing that lets the caller go on. test.sh builds this one file as libuser32.so,
 * libUser32.so and libShell32.so (the names Mono looks up) and preloads it for kernel32.
 */
#include <string.h>

typedef struct { int left, top, right, bottom; } RECT;

typedef struct {
	void *hIcon;
	int iIcon;
	int dwAttributes;
	char szDisplayName[260];
	char szTypeName[80];
} SHFILEINFO;

/* libgdiplus, the library behind Mono's System.Drawing: its bitmaps serve as HICONs. */
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
int GdipDisposeImage(void *image);

static int nextAtom = 0xC000;

/* kernel32 */
int GlobalAddAtom(const char *name) { return nextAtom++; }
int GlobalDeleteAtom(int atom) { return 0; }

/* user32 */
int RegisterHotKey(void *hWnd, int id, int modifiers, int key) { return 1; }
int UnregisterHotKey(void *hWnd, int id) { return 1; }
int GetSystemMetrics(int index) { return 0; }
void *GetForegroundWindow(void) { return 0; }
int SetForegroundWindow(void *hWnd) { return 1; }
int DestroyIcon(void *hIcon) { return GdipDisposeImage(hIcon) == 0; }

int GetWindowRect(void *hWnd, RECT *rect)
{
	memset(rect, 0, sizeof(RECT));
	return 0;
}

#define SPI_SETDESKWALLPAPER 0x14
#define SPI_GETSCREENSAVERRUNNING 0x72

int SystemParametersInfo(unsigned action, unsigned param, void *value, unsigned winIni)
{
	if (action == SPI_GETSCREENSAVERRUNNING)
		*(int *)value = 0;
	return action == SPI_GETSCREENSAVERRUNNING || action == SPI_SETDESKWALLPAPER;
}

/* shell32: the display name is the file's name, the icon a blank 16x16 bitmap. */
void *SHGetFileInfo(const char *path, int attributes, SHFILEINFO *info, unsigned size, unsigned flags)
{
	const char *name = strrchr(path, '/');
	name = name ? name + 1 : path;
	memset(info, 0, sizeof(SHFILEINFO));
	strncpy(info->szDisplayName, name, sizeof(info->szDisplayName) - 1);
	GdipCreateBitmapFromScan0(16, 16, 0, 0x26200A, 0, &info->hIcon);
	return info->hIcon;
}
