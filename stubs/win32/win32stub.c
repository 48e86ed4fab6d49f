/* Stand-in for the Win32 calls the product P/Invokes (user32.dll, gdi32.dll), mapped with Mono
 * dllmap files next to the assemblies. It answers as a Windows host with no device context:
 * no window DC, stock objects by index, and the font a window was given with WM_SETFONT. */
#include <stddef.h>
#include <stdint.h>

#define WM_SETFONT 0x0030
#define WM_GETFONT 0x0031
#define STOCK_LAST 19
#define MAX_FONTS 256

static struct { void *hwnd; void *font; } fonts[MAX_FONTS];

void *SendMessage(void *hwnd, int msg, void *wparam, void *lparam)
{
	int i, free_slot = -1;
	for (i = 0; i < MAX_FONTS; i++) {
		if (fonts[i].hwnd == hwnd && hwnd != NULL)
			break;
		if (fonts[i].hwnd == NULL && free_slot < 0)
			free_slot = i;
	}
	if (msg == WM_GETFONT)
		return i < MAX_FONTS ? fonts[i].font : NULL;
	if (msg == WM_SETFONT) {
		if (i == MAX_FONTS)
			i = free_slot;
		if (i >= 0) {
			fonts[i].hwnd = hwnd;
			fonts[i].font = wparam;
		}
	}
	return NULL;
}

void *GetDesktopWindow(void) { return (void *)(intptr_t)0x10010; }
void *GetWindowDC(void *hwnd) { return NULL; }
int ReleaseDC(void *hwnd, void *hdc) { return hdc != NULL; }

void *GetStockObject(int index)
{
	return (index >= 0 && index <= STOCK_LAST) ? (void *)(intptr_t)(0x8A000000 + index) : NULL;
}

int GetDeviceCaps(void *hdc, int index) { return 0; }
