/*
 * Stand-in for the Windows AdvApi32.dll and User32.dll functions that the project P/Invokes
 * (FxInstallTools: security identifiers; FxSkin.FxCaret: the caret; FxViewer.GetFocus;
 * FxInternetExplorerWrapper.SetForegroundWindow). Mono's dllmap in CymeNix.Framework.dll.config
 * and Supervisor.Core.dll.config points both names at this library (libspvwin32.so).
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

/* ---- AdvApi32: a security identifier holds its authority and sub-authorities ---- */

typedef struct {
	unsigned char authority[6];
	unsigned char count;
	uint32_t sub[8];
} sid_t;

int AllocateAndInitializeSid(const unsigned char *authority, unsigned char count,
	uint32_t s0, uint32_t s1, uint32_t s2, uint32_t s3, uint32_t s4, uint32_t s5, uint32_t s6, uint32_t s7,
	void **sid)
{
	sid_t *result = calloc(1, sizeof(sid_t));
	uint32_t values[8] = { s0, s1, s2, s3, s4, s5, s6, s7 };
	if (result == NULL || count > 8)
		return 0;
	memcpy(result->authority, authority, 6);
	result->count = count;
	memcpy(result->sub, values, sizeof(values));
	*sid = result;
	return 1;
}

void *FreeSid(void *sid)
{
	free(sid);
	return NULL;
}

static int copy_name(const char *value, char *buffer, uint32_t *size)
{
	uint32_t length = (uint32_t)strlen(value);
	if (buffer == NULL || *size <= length) {
		*size = length + 1;
		return 0;
	}
	strcpy(buffer, value);
	*size = length;
	return 1;
}

/* The builtin domain's groups: 0x220 administrators, 0x221 users (SID_NAME_USE 4: alias). */
int LookupAccountSid(const char *system, const sid_t *sid, char *name, uint32_t *nameSize,
	char *domain, uint32_t *domainSize, int *use)
{
	const char *account;
	if (sid == NULL || sid->count < 2 || sid->sub[0] != 0x20)
		return 0;
	if (sid->sub[1] == 0x220)
		account = "Administrators";
	else if (sid->sub[1] == 0x221)
		account = "Users";
	else
		return 0;
	*use = 4;
	return copy_name(account, name, nameSize) & copy_name("BUILTIN", domain, domainSize);
}

/* ---- User32: one caret, as Windows keeps one per thread; the window system draws its own ---- */

static int caret_x, caret_y, caret_visible;
static uint32_t caret_blink_time = 530;

int CreateCaret(void *window, void *bitmap, int width, int height) { caret_visible = 0; return 1; }
int ShowCaret(void *window) { caret_visible = 1; return 1; }
int HideCaret(void *window) { caret_visible = 0; return 1; }
int DestroyCaret(void) { caret_visible = 0; return 1; }
uint32_t GetCaretBlinkTime(void) { return caret_blink_time; }
int SetCaretBlinkTime(uint32_t milliseconds) { caret_blink_time = milliseconds; return 1; }
int SetCaretPos(int x, int y) { caret_x = x; caret_y = y; return 1; }
int GetCaretPos(int *point) { point[0] = caret_x; point[1] = caret_y; return 1; }

/* No native window has the focus or comes to the front: Mono's Windows Forms keeps its own. */
void *GetFocus(void) { return NULL; }
int SetForegroundWindow(intptr_t window) { return 1; }
