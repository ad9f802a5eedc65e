/*
 * Plain stand-in for the parts of Windows (user32.dll, gdi32.dll, kernel32.dll) that the
 * program calls. Windows is the host these machines lack; App.config maps the three DLLs
 * to this library under Mono.
 *
 * - The keyboard hook functions answer as Windows does on success, but no keys are delivered.
 * - GetSystemMetrics gives the real size of the X screen.
 * - GetMessage reports the real X pointer (polled on the root window) as WM_MOUSEMOVE,
 *   WM_LBUTTONDOWN and WM_LBUTTONUP with screen coordinates, and Escape as WM_KEYDOWN.
 * - GDI is not rebuilt: CreateCompatibleBitmap cannot create a bitmap and answers 0.
 */
#include <stdint.h>
#include <string.h>
#include <unistd.h>
#include <X11/Xlib.h>
#include <X11/keysym.h>

#define WM_KEYDOWN     0x0100
#define WM_MOUSEMOVE   0x0200
#define WM_LBUTTONDOWN 0x0201
#define WM_LBUTTONUP   0x0202
#define VK_ESCAPE      27

typedef struct {
	void *hwnd;
	uint32_t message;
	uint64_t wParam;
	int64_t lParam;
	uint32_t time;
	int32_t x, y;
} MSG;

typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t left, top, right, bottom; } RECT;

static Display *dpy;
static int lastX, lastY, lastDown, lastEscape;

static Display *display(void)
{
	if (!dpy)
		dpy = XOpenDisplay(NULL);
	return dpy;
}

/* Reads the pointer position, the left button and the Escape key. */
static void query(int *x, int *y, int *down, int *escape)
{
	Window root, child;
	int wx, wy;
	unsigned int mask = 0;
	char keys[32];
	KeyCode esc;

	*x = *y = *down = *escape = 0;
	if (!display())
		return;
	XQueryPointer(dpy, DefaultRootWindow(dpy), &root, &child, x, y, &wx, &wy, &mask);
	*down = (mask & Button1Mask) != 0;
	XQueryKeymap(dpy, keys);
	esc = XKeysymToKeycode(dpy, XK_Escape);
	*escape = (keys[esc / 8] >> (esc % 8)) & 1;
}

/* kernel32 */
void *LoadLibrary(const char *name) { return (void *)1; }

/* user32: the global keyboard hook */
void *SetWindowsHookEx(int id, void *callback, void *instance, uint32_t thread) { return (void *)1; }
int UnhookWindowsHookEx(void *hook) { return 1; }
int CallNextHookEx(void *hook, int code, int wParam, void *lParam) { return 0; }

/* user32: screen and mouse */
int GetSystemMetrics(int index)
{
	if (!display())
		return 0;
	if (index == 0)
		return DisplayWidth(dpy, DefaultScreen(dpy));
	if (index == 1)
		return DisplayHeight(dpy, DefaultScreen(dpy));
	return 0;
}

void *GetDesktopWindow(void) { return display() ? (void *)DefaultRootWindow(dpy) : 0; }

/* Tracking starts from the present pointer, with the button counted as up. */
void *SetCapture(void *hwnd)
{
	int down;
	query(&lastX, &lastY, &down, &lastEscape);
	lastDown = 0;
	return 0;
}

int ReleaseCapture(void) { return 1; }

/* Polls until the pointer moves, the left button changes or Escape goes down. A move is
   reported before the button change that came with it. */
int GetMessage(MSG *msg, void *hwnd, uint32_t min, uint32_t max)
{
	int x, y, down, escape;

	memset(msg, 0, sizeof(*msg));
	for (;;) {
		query(&x, &y, &down, &escape);
		if (escape && !lastEscape) {
			lastEscape = 1;
			msg->message = WM_KEYDOWN;
			msg->wParam = VK_ESCAPE;
			return 1;
		}
		lastEscape = escape;
		if (x != lastX || y != lastY)
			msg->message = WM_MOUSEMOVE;
		else if (down != lastDown)
			msg->message = (lastDown = down) ? WM_LBUTTONDOWN : WM_LBUTTONUP;
		else {
			usleep(5000);
			continue;
		}
		lastX = msg->x = x;
		lastY = msg->y = y;
		return 1;
	}
}

/* user32 and gdi32: GDI is not rebuilt. */
void *WindowFromPoint(POINT p) { return 0; }
void *GetDC(void *hwnd) { return 0; }
int ReleaseDC(void *hwnd, void *hdc) { return 1; }

int GetWindowRect(void *hwnd, RECT *rect)
{
	memset(rect, 0, sizeof(*rect));
	return 0;
}

void *CreateCompatibleDC(void *hdc) { return 0; }
void *CreateCompatibleBitmap(void *hdc, int width, int height) { return 0; }
void *SelectObject(void *hdc, void *obj) { return 0; }
int BitBlt(void *hdc, int x, int y, int w, int h, void *src, int sx, int sy, int rop) { return 0; }
int DeleteDC(void *hdc) { return 1; }
int DeleteObject(void *obj) { return 1; }
