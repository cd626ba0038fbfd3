/*
 * Stand-in for Windows' user32.dll (input hooks) and wtsapi32.dll (session notification) and the
 * card reader's felicalib.dll, which these machines don't have: one library, linked under the three
 * names so that they share this state. The card is $STUB_DIR/card; $STUB_DIR/events is taken at each
 * felica_polling (see the README), and what the hooks did is printed and added to $STUB_DIR/output.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <X11/Xlib.h>

#define WH_KEYBOARD_LL 13
#define WH_MOUSE_LL 14
#define WM_KEYDOWN 0x0100
#define WM_WTSSESSION_CHANGE 0x02B1
#define MAX_HOOKS 16

typedef intptr_t (*HOOKPROC)(int code, intptr_t wparam, intptr_t lparam);

typedef struct { uint32_t vkCode, scanCode, flags, time; uintptr_t extraInfo; } KBDLLHOOKSTRUCT;
typedef struct { int32_t x, y; uint32_t mouseData, flags, time; uintptr_t extraInfo; } MSLLHOOKSTRUCT;

static struct { int id; HOOKPROC proc; } hooks[MAX_HOOKS];
static Window session_window;
static Display *display;

/* user32 */
void *SetWindowsHookEx(int id, HOOKPROC proc, void *module, uint32_t thread)
{
    for (int i = 0; i < MAX_HOOKS; i++) {
        if (!hooks[i].proc) {
            hooks[i].id = id;
            hooks[i].proc = proc;
            return (void *)(intptr_t)(i + 1);
        }
    }
    return NULL;
}

int UnhookWindowsHookEx(void *hook)
{
    hooks[(intptr_t)hook - 1].proc = NULL;
    return 1;
}

intptr_t CallNextHookEx(void *hook, int code, intptr_t wparam, intptr_t lparam)
{
    return 0;
}

/* wtsapi32 */
int WTSRegisterSessionNotification(void *window, uint32_t flags)
{
    session_window = (Window)window;
    return 1;
}

int WTSUnRegisterSessionNotification(void *window)
{
    session_window = 0;
    return 1;
}

/* Calls each hook of the kind; the input is blocked when one of them answers non-zero. */
static const char *call_hooks(int id, intptr_t wparam, void *data)
{
    int blocked = 0;
    for (int i = 0; i < MAX_HOOKS; i++) {
        if (hooks[i].proc && hooks[i].id == id && hooks[i].proc(0, wparam, (intptr_t)data) != 0)
            blocked = 1;
    }
    return blocked ? "blocked" : "passed";
}

static void send_session(long code)
{
    if (!display)
        display = XOpenDisplay(NULL);
    XEvent ev;
    memset(&ev, 0, sizeof ev);
    ev.xclient.type = ClientMessage;
    ev.xclient.window = session_window;
    ev.xclient.message_type = XInternAtom(display, "_SWF_PostMessageAtom", False);
    ev.xclient.format = 32;
    ev.xclient.data.l[0] = (long)session_window;
    ev.xclient.data.l[1] = WM_WTSSESSION_CHANGE;
    ev.xclient.data.l[2] = code;
    XSendEvent(display, session_window, False, NoEventMask, &ev);
    XSync(display, False);
    printf("session %ld sent\n", code);
}

static void take_events(void)
{
    const char *dir = getenv("STUB_DIR");
    char path[4096], taken[4112], line[256], kind[16], arg[32];
    snprintf(path, sizeof path, "%s/events", dir ? dir : ".");
    snprintf(taken, sizeof taken, "%s.taken", path);
    if (rename(path, taken) != 0)
        return;
    snprintf(path, sizeof path, "%s/output", dir ? dir : ".");
    FILE *f = fopen(taken, "r"), *out = fopen(path, "a");
    while (f && fgets(line, sizeof line, f)) {
        long extra = 0;
        const char *verdict;
        if (sscanf(line, "%15s %31s %li", kind, arg, &extra) < 2)
            continue;
        long value = strtol(arg, NULL, 0);
        if (strcmp(kind, "key") == 0) {
            KBDLLHOOKSTRUCT k = { .vkCode = (uint32_t)value };
            verdict = call_hooks(WH_KEYBOARD_LL, WM_KEYDOWN, &k);
        } else if (strcmp(kind, "mouse") == 0) {
            MSLLHOOKSTRUCT m = { .mouseData = (uint32_t)extra << 16 };
            verdict = call_hooks(WH_MOUSE_LL, value, &m);
        } else {
            if (strcmp(kind, "session") == 0)
                send_session(value);
            continue;
        }
        printf("%s %s %s\n", kind, arg, verdict);
        if (out)
            fprintf(out, "%s %s %s\n", kind, arg, verdict);
    }
    if (f)
        fclose(f);
    if (out)
        fclose(out);
    remove(taken);
    fflush(stdout);
}

/* felicalib */
void *pasori_open(char *dummy)
{
    static int reader;
    return &reader;
}

int pasori_init(void *pasori)
{
    return 0;
}

void *felica_polling(void *pasori, uint16_t systemcode, uint8_t rfu, uint8_t timeslot)
{
    take_events();

    const char *dir = getenv("STUB_DIR");
    char path[4096], hex[17] = "";
    snprintf(path, sizeof path, "%s/card", dir ? dir : ".");
    FILE *f = fopen(path, "r");
    if (!f)
        return NULL;
    int n = fscanf(f, "%16[0-9A-Fa-f]", hex);
    fclose(f);
    if (n != 1 || strlen(hex) != 16)
        return NULL;

    uint8_t *idm = malloc(8);
    for (int i = 0; i < 8; i++)
        sscanf(hex + 2 * i, "%2hhx", &idm[i]);
    return idm;
}

void felica_getidm(void *felica, uint8_t *buf)
{
    memcpy(buf, felica, 8);
}

void felica_free(void *felica)
{
    free(felica);
}
