/* Stand-in for the winspool.drv calls the product makes (EnumPrintersW, OpenPrinterW, SetPrinterDataW,
 * ClosePrinter), mapped with a Mono dllmap next to MiroLin.dll. The printers of a machine are the
 * <Printer Name=".."/> entries of its state file <DALROTO_SERVER_STATE>/<MACHINE>.xml (written by the
 * Windows server stand-in, stubs/WindowsServer); their printer data is kept beside it in <MACHINE>.printers,
 * one line a printer: name, then TAB-separated value=number entries. A machine without a state file does
 * not answer. Strings: Name and pValueName arrive as UTF-8 (CharSet.Auto under Mono), printer names as UTF-16. */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>
#include <ctype.h>

#define ERROR_INVALID_HANDLE 6
#define ERROR_INSUFFICIENT_BUFFER 122
#define ERROR_INVALID_PRINTER_NAME 1801
#define RPC_S_SERVER_UNAVAILABLE 1722
#define REG_DWORD 4
#define MAX_PRINTERS 64
#define NAME_LEN 256
#define LINE_LEN 4096

typedef struct { uint32_t Flags; uint16_t *pDescription, *pName, *pComment; } PRINTER_INFO_1W;
typedef struct { char machine[NAME_LEN]; char printer[NAME_LEN]; } printer_handle;

/* "\\SERVER" or "\\SERVER\printer" -> machine as the state files name it, and the printer */
static void split_name(const char *name, char *machine, char *printer)
{
	char host[NAME_LEN] = "";
	while (*name == '\\') name++;
	snprintf(host, sizeof host, "%s", name);
	char *slash = strchr(host, '\\');
	printer[0] = 0;
	if (slash) { *slash = 0; snprintf(printer, NAME_LEN, "%s", slash + 1); }
	char self[NAME_LEN] = "";
	gethostname(self, sizeof self);
	if (!*host || !strcmp(host, ".") || !strcasecmp(host, "localhost") || !strcasecmp(host, self))
		strcpy(machine, "localhost");
	else
		for (int i = 0; (machine[i] = (char)toupper((unsigned char)host[i])); i++);
}

static void state_file(char *path, const char *machine, const char *ext)
{
	const char *dir = getenv("DALROTO_SERVER_STATE");
	const char *tmp = getenv("TMPDIR");
	if (dir) snprintf(path, LINE_LEN, "%s/%s.%s", dir, machine, ext);
	else snprintf(path, LINE_LEN, "%s/DalroToServerState/%s.%s", tmp ? tmp : "/tmp", machine, ext);
}

/* the machine's printers, from its state file; -1 when the machine does not answer */
static int list_printers(const char *machine, char names[][NAME_LEN])
{
	char path[LINE_LEN], line[LINE_LEN];
	int n = 0;
	state_file(path, machine, "xml");
	FILE *f = fopen(path, "r");
	if (!f) return -1;
	while (n < MAX_PRINTERS && fgets(line, sizeof line, f)) {
		char *p = strstr(line, "<Printer Name=\"");
		if (!p) continue;
		p += strlen("<Printer Name=\"");
		char *end = strchr(p, '"');
		if (!end) continue;
		*end = 0;
		snprintf(names[n++], NAME_LEN, "%s", p);
	}
	fclose(f);
	return n;
}

static size_t utf16_len(const char *s) { return strlen(s) + 1; }
static uint16_t *put_utf16(uint16_t *dst, const char *s) { while ((*dst++ = (uint8_t)*s++)); return dst; }

uint32_t EnumPrintersW(uint32_t flags, const char *name, uint32_t level, uint8_t *buffer, uint32_t size, uint32_t *needed, uint32_t *returned)
{
	char machine[NAME_LEN], printer[NAME_LEN], names[MAX_PRINTERS][NAME_LEN], full[2 * NAME_LEN + 4];
	split_name(name ? name : "", machine, printer);
	int n = list_printers(machine, names);
	*returned = 0;
	if (n < 0 || level != 1) { errno = RPC_S_SERVER_UNAVAILABLE; return 0; }
	size_t total = n * sizeof(PRINTER_INFO_1W);
	for (int i = 0; i < n; i++) {
		snprintf(full, sizeof full, "\\\\%s\\%s", machine, names[i]);
		total += 2 * (utf16_len(full) + utf16_len(names[i]) + 1) * sizeof(uint16_t);
	}
	*needed = (uint32_t)total;
	if (!buffer || size < total) { errno = ERROR_INSUFFICIENT_BUFFER; return 0; }
	PRINTER_INFO_1W *info = (PRINTER_INFO_1W *)buffer;
	uint16_t *text = (uint16_t *)(buffer + n * sizeof(PRINTER_INFO_1W));
	for (int i = 0; i < n; i++) {
		snprintf(full, sizeof full, "\\\\%s\\%s", machine, names[i]);
		info[i].Flags = 0;
		info[i].pDescription = text; text = put_utf16(text, names[i]);
		info[i].pName = text; text = put_utf16(text, full);
		info[i].pComment = text; text = put_utf16(text, "");
	}
	*returned = (uint32_t)n;
	return 1;
}

uint32_t OpenPrinterW(const uint16_t *name, void **handle, void *defaults)
{
	char narrow[2 * NAME_LEN], machine[NAME_LEN], printer[NAME_LEN], names[MAX_PRINTERS][NAME_LEN];
	size_t i = 0;
	for (; name && name[i] && i < sizeof narrow - 1; i++) narrow[i] = (char)name[i];
	narrow[i] = 0;
	split_name(narrow, machine, printer);
	int n = list_printers(machine, names);
	for (int k = 0; k < n; k++)
		if (!strcasecmp(names[k], printer)) {
			printer_handle *h = malloc(sizeof *h);
			strcpy(h->machine, machine);
			strcpy(h->printer, names[k]);
			*handle = h;
			return 1;
		}
	*handle = NULL;
	errno = n < 0 ? RPC_S_SERVER_UNAVAILABLE : ERROR_INVALID_PRINTER_NAME;
	return 0;
}

/* rewrites the printer's line in <MACHINE>.printers with value=data */
uint32_t SetPrinterDataW(printer_handle *h, const char *value, uint32_t type, const uint8_t *data, uint32_t size)
{
	char path[LINE_LEN], next[LINE_LEN], line[LINE_LEN], out[64 * LINE_LEN] = "", entry[LINE_LEN];
	if (!h) return ERROR_INVALID_HANDLE;
	uint32_t number = 0;
	memcpy(&number, data, size < 4 ? size : 4);
	state_file(path, h->machine, "printers");
	snprintf(next, sizeof next, "%s.new", path);
	FILE *in = fopen(path, "r");
	int found = 0;
	while (in && fgets(line, sizeof line, in)) {
		line[strcspn(line, "\n")] = 0;
		size_t len = strlen(h->printer);
		if (!strncmp(line, h->printer, len) && (line[len] == '\t' || !line[len])) {
			/* keep the other values of this printer, replace this one */
			char rebuilt[LINE_LEN];
			snprintf(rebuilt, sizeof rebuilt, "%s", h->printer);
			char *save = NULL;
			for (char *tok = strtok_r(line + len, "\t", &save); tok; tok = strtok_r(NULL, "\t", &save))
				if (strncmp(tok, value, strlen(value)) || tok[strlen(value)] != '=')
					snprintf(rebuilt + strlen(rebuilt), sizeof rebuilt - strlen(rebuilt), "\t%s", tok);
			snprintf(line, sizeof line, "%s\t%s=%u", rebuilt, value, number);
			found = 1;
		}
		snprintf(out + strlen(out), sizeof out - strlen(out), "%s\n", line);
	}
	if (in) fclose(in);
	if (!found) {
		snprintf(entry, sizeof entry, "%s\t%s=%u\n", h->printer, value, number);
		snprintf(out + strlen(out), sizeof out - strlen(out), "%s", entry);
	}
	FILE *o = fopen(next, "w");
	if (!o) return (uint32_t)errno;
	fputs(out, o);
	fclose(o);
	rename(next, path);
	return 0;
}

uint32_t ClosePrinter(printer_handle *h)
{
	if (!h) { errno = ERROR_INVALID_HANDLE; return 0; }
	free(h);
	return 1;
}
