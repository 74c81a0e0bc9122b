/* Stand-in for Windows' user32, not Windows: a table of window rectangles by handle, written by
   MoveWindow (which also takes a handle it has not seen, as there is no CreateWindow here) and
   read by GetWindowRect. Built by stubs/Word/Word.csproj into user32.dll.so. */
#include <pthread.h>
#include <stdint.h>

typedef struct { int left, top, right, bottom; } RECT;

#define MAX_WINDOWS 1024

static struct { intptr_t hwnd; RECT rect; } windows[MAX_WINDOWS];
static int count;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static int find(intptr_t hwnd)
{
    for (int i = 0; i < count; i++)
        if (windows[i].hwnd == hwnd)
            return i;
    return -1;
}

int MoveWindow(intptr_t hwnd, int x, int y, int width, int height, int repaint)
{
    pthread_mutex_lock(&lock);
    int i = find(hwnd);
    if (i < 0 && count < MAX_WINDOWS) {
        i = count++;
        windows[i].hwnd = hwnd;
    }
    if (i >= 0)
        windows[i].rect = (RECT){ x, y, x + width, y + height };
    pthread_mutex_unlock(&lock);
    return i >= 0;
}

/* An unknown handle gives 0, as Windows gives FALSE. */
int GetWindowRect(intptr_t hwnd, RECT *rect)
{
    pthread_mutex_lock(&lock);
    int i = find(hwnd);
    if (i >= 0)
        *rect = windows[i].rect;
    pthread_mutex_unlock(&lock);
    return i >= 0;
}
