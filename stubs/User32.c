/*
 * Stand-in for Windows' User32.dll, for running Daily Report under Mono on X11.
 * Holds only what the program calls: RegisterHotKey, UnregisterHotKey (HotKeyController)
 * and SendMessage (MainForm, DailyReportApplicationMessageBox).
 * Built with gcc into bin/libUser32.so, where Mono looks for DllImport("User32.dll").
 *
 * A hot key is a key grab on the X root window, made on a display connection of its own;
 * a thread waits for the presses and posts WM_HOTKEY to the window the way Mono's X11
 * driver takes posted messages (a ClientMessage of type _SWF_PostMessageAtom).
 */
#include <X11/Xlib.h>
#include <X11/keysym.h>
#include <pthread.h>
#include <poll.h>

#define WM_HOTKEY 0x0312
#define MAX_HOTKEYS 64
#define MODIFIER_MASKS (ShiftMask | ControlMask | Mod1Mask | Mod4Mask)

typedef struct
{
    int used;
    Window hwnd;
    int id;
    KeyCode keycode;
    unsigned int modifiers;
} HotKeyEntry;

static Display *display;
static HotKeyEntry hotkeys[MAX_HOTKEYS];
static pthread_mutex_t hotkeys_lock = PTHREAD_MUTEX_INITIALIZER;
static int grab_failed;

static int on_grab_error(Display *d, XErrorEvent *error)
{
    grab_failed = 1;
    return 0;
}

/* Windows virtual keys A-Z, 0-9 and F1-F24 */
static KeySym virtual_key_to_keysym(unsigned int vk)
{
    if (vk >= 'A' && vk <= 'Z')
        return XK_a + (vk - 'A');
    if (vk >= '0' && vk <= '9')
        return XK_0 + (vk - '0');
    if (vk >= 0x70 && vk <= 0x87)
        return XK_F1 + (vk - 0x70);
    return NoSymbol;
}

/* MOD_ALT 1, MOD_CONTROL 2, MOD_SHIFT 4, MOD_WIN 8 */
static unsigned int modifiers_to_mask(unsigned int modifiers)
{
    unsigned int mask = 0;
    if (modifiers & 1)
        mask |= Mod1Mask;
    if (modifiers & 2)
        mask |= ControlMask;
    if (modifiers & 4)
        mask |= ShiftMask;
    if (modifiers & 8)
        mask |= Mod4Mask;
    return mask;
}

static void post_hotkey(Window hwnd, int id)
{
    XEvent event = { 0 };
    event.xclient.type = ClientMessage;
    event.xclient.window = hwnd;
    event.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
    event.xclient.format = 32;
    event.xclient.data.l[0] = (long)hwnd;
    event.xclient.data.l[1] = WM_HOTKEY;
    event.xclient.data.l[2] = id;
    event.xclient.data.l[3] = 0;
    XSendEvent(display, hwnd, False, NoEventMask, &event);
    XFlush(display);
}

static void *wait_for_hotkeys(void *unused)
{
    struct pollfd connection;
    XEvent event;
    int i;

    connection.fd = ConnectionNumber(display);
    connection.events = POLLIN;
    for (;;)
    {
        pthread_mutex_lock(&hotkeys_lock);
        while (XPending(display))
        {
            XNextEvent(display, &event);
            if (event.type != KeyPress)
                continue;
            for (i = 0; i < MAX_HOTKEYS; i++)
            {
                if (hotkeys[i].used && hotkeys[i].keycode == event.xkey.keycode
                    && hotkeys[i].modifiers == (event.xkey.state & MODIFIER_MASKS))
                    post_hotkey(hotkeys[i].hwnd, hotkeys[i].id);
            }
        }
        pthread_mutex_unlock(&hotkeys_lock);
        poll(&connection, 1, 100);
    }
    return NULL;
}

int RegisterHotKey(void *hWnd, int id, unsigned int fsModifiers, unsigned int vk)
{
    KeySym keysym = virtual_key_to_keysym(vk);
    KeyCode keycode = 0;
    int (*previous_handler)(Display *, XErrorEvent *);
    pthread_t thread;
    int i, slot = -1;

    pthread_mutex_lock(&hotkeys_lock);
    if (display == NULL)
    {
        display = XOpenDisplay(NULL);
        if (display != NULL)
            pthread_create(&thread, NULL, wait_for_hotkeys, NULL);
    }
    for (i = 0; i < MAX_HOTKEYS && slot < 0; i++)
    {
        if (!hotkeys[i].used)
            slot = i;
    }
    if (display != NULL && keysym != NoSymbol)
        keycode = XKeysymToKeycode(display, keysym);
    if (slot < 0 || keycode == 0)
    {
        pthread_mutex_unlock(&hotkeys_lock);
        return 0;
    }

    XSync(display, False);
    grab_failed = 0;
    previous_handler = XSetErrorHandler(on_grab_error);
    XGrabKey(display, keycode, modifiers_to_mask(fsModifiers), DefaultRootWindow(display),
             False, GrabModeAsync, GrabModeAsync);
    XSync(display, False);
    XSetErrorHandler(previous_handler);
    if (!grab_failed)
    {
        hotkeys[slot].used = 1;
        hotkeys[slot].hwnd = (Window)hWnd;
        hotkeys[slot].id = id;
        hotkeys[slot].keycode = keycode;
        hotkeys[slot].modifiers = modifiers_to_mask(fsModifiers);
    }
    pthread_mutex_unlock(&hotkeys_lock);
    return !grab_failed;
}

int UnregisterHotKey(void *hWnd, int id)
{
    int i, found = 0;

    pthread_mutex_lock(&hotkeys_lock);
    for (i = 0; i < MAX_HOTKEYS; i++)
    {
        if (hotkeys[i].used && hotkeys[i].hwnd == (Window)hWnd && hotkeys[i].id == id)
        {
            XUngrabKey(display, hotkeys[i].keycode, hotkeys[i].modifiers, DefaultRootWindow(display));
            XFlush(display);
            hotkeys[i].used = 0;
            found = 1;
        }
    }
    pthread_mutex_unlock(&hotkeys_lock);
    return found;
}

/* No window manager here moves windows on WM_NCLBUTTONDOWN: nothing to do. */
int SendMessage(void *hWnd, int Msg, int wParam, int lParam)
{
    return 0;
}
