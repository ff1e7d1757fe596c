/*
 * Plain stand-in for the three user32.dll menu calls FWUpgrade makes to grey out its close box,
 * built as libuser32.so. Mono has no user32 and draws its own window frames, so this keeps one
 * system menu per window handle in memory: the items' states change, nothing is drawn.
 */
#include <stdint.h>

#define MENU_ITEMS 7 /* Restore, Move, Size, Minimize, Maximize, separator, Close */
#define MENUS 16
#define MF_BYPOSITION 0x400

typedef struct { void *window; int states[MENU_ITEMS]; } Menu;

static Menu menus[MENUS];

void *GetSystemMenu(void *window, int revert)
{
	for (int i = 0; i < MENUS; i++) {
		if (menus[i].window == window || !menus[i].window) {
			menus[i].window = window;
			if (revert)
				for (int j = 0; j < MENU_ITEMS; j++) menus[i].states[j] = 0;
			return &menus[i];
		}
	}
	return 0;
}

int GetMenuItemCount(void *menu) { return menu ? MENU_ITEMS : -1; }

int EnableMenuItem(void *menu, int item, int flags)
{
	Menu *m = menu;
	if (!m || !(flags & MF_BYPOSITION) || item < 0 || item >= MENU_ITEMS) return -1;
	int previous = m->states[item];
	m->states[item] = flags & 3;
	return previous;
}
