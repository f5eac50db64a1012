/*
 * plxstub.c - STAND-IN for the PCI bridge vendor's API DLLs (PlxAPI35, PlxApi44, PlxApi521,
 * PlxApi631, PlxApi710), for running the hardware classes without the boards. It is not the
 * vendor's library: its devices are plain simulated PCI devices read from a settings file.
 *
 * build.sh builds it once per DLL name; PLXSTUB_API (35, 44, 521, 631, 710) selects the calls
 * and the struct layouts that the C# DllImports of that DLL declare. Mono maps each DLL name
 * to its library with the dllmap in nsNorriRix/nsNorriRix.dll.config.
 *
 * Settings file: the path in the environment variable PLXSTUB_DEVICES (unset or empty: no
 * devices). It is read at the first find, and read again when the variable names another file
 * while no device is open. One device per line, fields key=value separated by blanks, '#'
 * starts a comment; numbers are C style (0x1832 or 6194).
 *   vendor= device=        PCI vendor and device ID (both required)
 *   subvendor= subdevice=  PCI subsystem vendor and subsystem ID (default 0)
 *   rev=                   PCI revision (default 0)
 *   bus= slot=             PCI location (default bus = 1 + the device's index, slot 0);
 *                          the function is always 0
 *   family=                bridge chip family that the 7.1 find reports (default 2, the
 *                          PCI-to-local-bus bridge family that ALPLX_71 asks for)
 *   chip=                  bridge chip type that the 6.3/7.1 find reports (default 0)
 *   apiindex=              ApiIndex that the find reports (default 0)
 *   eeprom=                EEPROM contents from offset 0: up to 256 bytes as hex digits, two
 *                          per byte, '_' between digits is ignored (for grouping); bytes not
 *                          given read 0xFF; without eeprom= the device has no EEPROM
 * Example:  vendor=0x1832 device=0x4018 subvendor=0x1832 subdevice=0x0001 bus=1 slot=4 eeprom=1840...
 *
 * The eeprom bytes are the 256-byte image as the hardware classes see it (PCIBus.pciEEPROM):
 * 16-bit words, low byte first. A 32-bit read by offset returns the word at the offset in bits
 * 16..31 and the next word in bits 0..15, the order the bridge's serial EEPROM gives them out;
 * a write by offset takes the same order. The 3.5 block read and write copy the image as it is.
 *
 * Devices: find matches bus, slot, function, vendor, device, subsystem IDs and revision; a
 * field of all ones (-1, 0xFF, 0xFFFF) matches any. Device number n is the n-th match in file
 * order. Config space (4 KiB) holds the IDs (0x00, 0x08, 0x2C), the rest 0; it is plain memory.
 * Each BAR maps a zeroed 64 KiB window, shared by all maps of the same device and BAR and freed
 * by the last unmap (35/44 hand the address out as an int, so their windows lie below 2 GiB).
 * DMA channels 0..7 open, close, pause and resume; a transfer copies ByteCount bytes from the
 * device's BAR 3 window at LocalAddr into the caller's buffer (0 past the window's end, or when
 * BAR 3 is not mapped) and is done at once. State lives in memory only.
 */
#define _GNU_SOURCE
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <pthread.h>
#include <sys/mman.h>
#include <unistd.h>

#ifndef PLXSTUB_API
#error "build with -DPLXSTUB_API=35, 44, 521, 631 or 710 (see build.sh)"
#endif
#ifndef MAP_FIXED_NOREPLACE
#define MAP_FIXED_NOREPLACE 0x100000
#endif

/* Return codes: ApiSuccess = 0x200, counting up, as RETURN_CODE_63 in the C# code. */
enum {
	ApiSuccess = 0x200, ApiFailed, ApiNullParam, ApiUnsupportedFunction, ApiNoActiveDriver,
	ApiConfigAccessFailed, ApiInvalidDeviceInfo, ApiInvalidDriverVersion, ApiInvalidOffset,
	ApiInvalidData, ApiInvalidSize, ApiInvalidAddress, ApiInvalidAccessType, ApiInvalidIndex,
	ApiInvalidPowerState, ApiInvalidIopSpace, ApiInvalidHandle, ApiInvalidPciSpace,
	ApiInvalidBusIndex, ApiInsufficientResources, ApiWaitTimeout, ApiWaitCanceled,
	ApiDmaChannelUnavailable, ApiDmaChannelInvalid, ApiDmaDone, ApiDmaPaused, ApiDmaInProgress,
	ApiDmaCommandInvalid, ApiDmaInvalidChannelPriority, ApiDmaSglPagesGetError,
	ApiDmaSglPagesLockError, ApiMuFifoEmpty, ApiMuFifoFull, ApiPowerDown, ApiHSNotSupported,
	ApiVPDNotSupported, ApiLastError
};

#define MAXDEV 32
#define MAXHANDLE 1024	/* handles a caller never closes stay taken until its finalizer runs */
#define NBAR 6
#define BARSIZE 0x10000
#define CFGSIZE 0x1000
#define EESIZE 256
#define NCHAN 8
#define DMA_BAR 3
#define OBJ_TAG 0x504C0000u	/* object IsValidTag: tag | handle */

struct sdev {
	uint16_t vendor, device, subvendor, subdevice, chip;
	uint8_t rev, bus, slot, family, apiindex, has_ee;
	uint8_t ee[EESIZE];
	uint8_t cfg[CFGSIZE];
	uint8_t *bar[NBAR];
	int barref[NBAR];
	struct { int open, paused; uint8_t prop[16]; } ch[NCHAN];	/* prop: 7.1 Get/SetProperties */
};

/* What a find key asks for; -1 = any. */
struct want { int bus, slot, fn, vendor, device, subvendor, subdevice, rev; };

static pthread_mutex_t mu = PTHREAD_MUTEX_INITIALIZER;
static struct sdev devs[MAXDEV];
static int ndev, loaded;
static char loaded_path[4096];
static int hdev[MAXHANDLE];	/* device index + 1, 0 = free */

#define LOCK pthread_mutex_lock(&mu)
#define UNLOCK pthread_mutex_unlock(&mu)
#define SETRC(p, v) do { if (p) *(p) = (v); } while (0)
#define ANY(w, v) ((w) < 0 || (w) == (v))
#define LOCKED(expr) ({ __typeof__(expr) r_; LOCK; r_ = (expr); UNLOCK; r_; })
#define UNUSED_OK __attribute__((unused))	/* not every API version calls it */

static void put16(uint8_t *p, unsigned v) { p[0] = v & 0xFF; p[1] = (v >> 8) & 0xFF; }

static void cfg_init(struct sdev *d)
{
	memset(d->cfg, 0, CFGSIZE);
	put16(d->cfg + 0x00, d->vendor);
	put16(d->cfg + 0x02, d->device);
	d->cfg[0x08] = d->rev;
	put16(d->cfg + 0x2C, d->subvendor);
	put16(d->cfg + 0x2E, d->subdevice);
}

static int hexval(int c)
{
	if (c >= '0' && c <= '9') return c - '0';
	if (c >= 'a' && c <= 'f') return c - 'a' + 10;
	if (c >= 'A' && c <= 'F') return c - 'A' + 10;
	return -1;
}

/* Parses one settings line into devs[ndev]; returns NULL or what is wrong. */
static const char *parse_line(char *line)
{
	struct sdev *d = &devs[ndev];
	int have_vendor = 0, have_device = 0;
	char *tok, *save;

	memset(d, 0, sizeof *d);
	d->bus = (uint8_t)(ndev + 1);
	d->family = 2;
	memset(d->ee, 0xFF, EESIZE);
	for (tok = strtok_r(line, " \t\r\n", &save); tok; tok = strtok_r(NULL, " \t\r\n", &save)) {
		char *v = strchr(tok, '='), *end;
		unsigned long n;

		if (!v) return "field without '='";
		*v++ = 0;
		if (!strcmp(tok, "eeprom")) {
			int nib = 0;
			for (; *v; v++) {
				if (*v == '_') continue;
				if (hexval(*v) < 0) return "eeprom has a character that is not a hex digit or '_'";
				if (nib == 2 * EESIZE) return "eeprom has more than 256 bytes";
				d->ee[nib / 2] = (uint8_t)(nib % 2 ? (d->ee[nib / 2] & 0xF0) | hexval(*v) : hexval(*v) << 4);
				nib++;
			}
			if (nib % 2) return "eeprom has an odd number of hex digits";
			d->has_ee = 1;
			continue;
		}
		n = strtoul(v, &end, 0);
		if (!*v || *end) return "value is not a number";
		if (!strcmp(tok, "vendor")) d->vendor = (uint16_t)n, have_vendor = 1;
		else if (!strcmp(tok, "device")) d->device = (uint16_t)n, have_device = 1;
		else if (!strcmp(tok, "subvendor")) d->subvendor = (uint16_t)n;
		else if (!strcmp(tok, "subdevice")) d->subdevice = (uint16_t)n;
		else if (!strcmp(tok, "rev")) d->rev = (uint8_t)n;
		else if (!strcmp(tok, "bus")) d->bus = (uint8_t)n;
		else if (!strcmp(tok, "slot")) d->slot = (uint8_t)n;
		else if (!strcmp(tok, "family")) d->family = (uint8_t)n;
		else if (!strcmp(tok, "chip")) d->chip = (uint16_t)n;
		else if (!strcmp(tok, "apiindex")) d->apiindex = (uint8_t)n;
		else return "unknown field";
	}
	if (!have_vendor || !have_device) return "vendor= and device= are required";
	cfg_init(d);
	return NULL;
}

/* Reads the settings file named by PLXSTUB_DEVICES, unless it is the one already read or a
 * device is open. Called with the lock held. */
static void load(void)
{
	const char *path = getenv("PLXSTUB_DEVICES");
	char *line = NULL;
	size_t cap = 0;
	int i, b, lineno = 0;
	FILE *f;

	if (!path) path = "";
	if (loaded && !strcmp(path, loaded_path)) return;
	for (i = 0; i < MAXHANDLE; i++)
		if (hdev[i]) return;
	for (i = 0; i < ndev; i++)
		for (b = 0; b < NBAR; b++)
			if (devs[i].bar[b]) munmap(devs[i].bar[b], BARSIZE);
	ndev = 0;
	loaded = 1;
	snprintf(loaded_path, sizeof loaded_path, "%s", path);
	if (!*path) return;
	if (!(f = fopen(path, "r"))) {
		fprintf(stderr, "plxstub: cannot read %s (PLXSTUB_DEVICES)\n", path);
		return;
	}
	while (getline(&line, &cap, f) > 0) {
		char *hash = strchr(line, '#'), *p;
		const char *err;

		lineno++;
		if (hash) *hash = 0;
		for (p = line; *p == ' ' || *p == '\t' || *p == '\r' || *p == '\n'; p++)
			;
		if (!*p) continue;
		if (ndev == MAXDEV) {
			fprintf(stderr, "plxstub: %s:%d: more than %d devices, rest ignored\n", path, lineno, MAXDEV);
			break;
		}
		if ((err = parse_line(line)))
			fprintf(stderr, "plxstub: %s:%d: %s; line ignored\n", path, lineno, err);
		else
			ndev++;
	}
	free(line);
	fclose(f);
}

/* Index of the n-th device that matches w, or -1. */
static int find_dev(const struct want *w, int n)
{
	int i;

	for (i = 0; i < ndev; i++) {
		struct sdev *d = &devs[i];
		if (ANY(w->bus, d->bus) && ANY(w->slot, d->slot) && ANY(w->fn, 0) &&
		    ANY(w->vendor, d->vendor) && ANY(w->device, d->device) &&
		    ANY(w->subvendor, d->subvendor) && ANY(w->subdevice, d->subdevice) &&
		    ANY(w->rev, d->rev) && n-- == 0)
			return i;
	}
	return -1;
}

UNUSED_OK static int count_dev(const struct want *w)
{
	int n = 0;

	while (find_dev(w, n) >= 0)
		n++;
	return n;
}

static int handle_new(int i)
{
	int h;

	for (h = 0; h < MAXHANDLE; h++)
		if (!hdev[h]) {
			hdev[h] = i + 1;
			return h + 1;
		}
	return 0;
}

static struct sdev *handle_dev(uint32_t h)
{
	return h >= 1 && h <= MAXHANDLE && hdev[h - 1] ? &devs[hdev[h - 1] - 1] : NULL;
}

static void *win_alloc(void)
{
#if PLXSTUB_API == 35 || PLXSTUB_API == 44
	uintptr_t a;

	for (a = 0x10000000; a < 0x80000000u; a += BARSIZE) {
		void *p = mmap((void *)a, BARSIZE, PROT_READ | PROT_WRITE,
			       MAP_PRIVATE | MAP_ANONYMOUS | MAP_FIXED_NOREPLACE, -1, 0);
		if (p == (void *)a) return p;
		if (p != MAP_FAILED) munmap(p, BARSIZE);
	}
	return NULL;
#else
	void *p = mmap(NULL, BARSIZE, PROT_READ | PROT_WRITE, MAP_PRIVATE | MAP_ANONYMOUS, -1, 0);
	return p == MAP_FAILED ? NULL : p;
#endif
}

static int bar_map(struct sdev *d, int bar, uint8_t **va)
{
	if (!d) return ApiInvalidDeviceInfo;
	if (!va) return ApiNullParam;
	if (bar < 0 || bar >= NBAR) return ApiInvalidIndex;
	if (!d->bar[bar] && !(d->bar[bar] = win_alloc())) return ApiInsufficientResources;
	d->barref[bar]++;
	*va = d->bar[bar];
	return ApiSuccess;
}

static int bar_unmap(struct sdev *d, uint8_t *va)
{
	int b;

	if (!d) return ApiInvalidDeviceInfo;
	for (b = 0; b < NBAR; b++)
		if (va && d->bar[b] == va) {
			if (--d->barref[b] == 0) {
				munmap(d->bar[b], BARSIZE);
				d->bar[b] = NULL;
			}
			return ApiSuccess;
		}
	return ApiInvalidAddress;
}

/* Config register read by location, as the bus-number calls do. */
static uint32_t cfg_read_at(int bus, int slot, int fn, int off, int *rc)
{
	int i;

	load();
	for (i = 0; i < ndev; i++)
		if (devs[i].bus == bus && devs[i].slot == slot && fn == 0) {
			if (off < 0 || off >= CFGSIZE || (off & 3)) break;
			SETRC(rc, ApiSuccess);
			return *(uint32_t *)(devs[i].cfg + off);
		}
	SETRC(rc, i < ndev ? ApiInvalidOffset : ApiInvalidDeviceInfo);
	return 0xFFFFFFFFu;
}

UNUSED_OK static uint32_t cfg_read(struct sdev *d, int off, int *rc)
{
	if (!d || off < 0 || off >= CFGSIZE || (off & 3)) {
		SETRC(rc, d ? ApiInvalidOffset : ApiInvalidDeviceInfo);
		return 0xFFFFFFFFu;
	}
	SETRC(rc, ApiSuccess);
	return *(uint32_t *)(d->cfg + off);
}

UNUSED_OK static int cfg_write(struct sdev *d, int off, uint32_t v)
{
	if (!d) return ApiInvalidDeviceInfo;
	if (off < 0 || off >= CFGSIZE || (off & 3)) return ApiInvalidOffset;
	*(uint32_t *)(d->cfg + off) = v;
	return ApiSuccess;
}

static void dev_reset(struct sdev *d)
{
	int c;

	if (!d) return;
	cfg_init(d);
	for (c = 0; c < NCHAN; c++)
		d->ch[c].paused = 0;
}

static int ee_present(struct sdev *d, int *rc)
{
	SETRC(rc, d ? ApiSuccess : ApiInvalidDeviceInfo);
	return d && d->has_ee;
}

static int ee_check(struct sdev *d, int off)
{
	if (!d) return ApiInvalidDeviceInfo;
	if (!d->has_ee) return ApiFailed;
	if (off < 0 || off > EESIZE - 4 || (off & 3)) return ApiInvalidOffset;
	return ApiSuccess;
}

UNUSED_OK static int ee_read(struct sdev *d, int off, uint32_t *v)
{
	int rc = ee_check(d, off);
	uint8_t *b;

	if (rc != ApiSuccess) return rc;
	if (!v) return ApiNullParam;
	b = d->ee + off;
	*v = (uint32_t)b[1] << 24 | (uint32_t)b[0] << 16 | (uint32_t)b[3] << 8 | b[2];
	return ApiSuccess;
}

UNUSED_OK static int ee_write(struct sdev *d, int off, uint32_t v)
{
	int rc = ee_check(d, off);
	uint8_t *b;

	if (rc != ApiSuccess) return rc;
	b = d->ee + off;
	b[0] = (v >> 16) & 0xFF;
	b[1] = v >> 24;
	b[2] = v & 0xFF;
	b[3] = (v >> 8) & 0xFF;
	return ApiSuccess;
}

static int dma_check(struct sdev *d, int ch)
{
	if (!d) return ApiInvalidDeviceInfo;
	if (ch < 0 || ch >= NCHAN) return ApiDmaChannelInvalid;
	return d->ch[ch].open ? ApiSuccess : ApiDmaChannelUnavailable;
}

/* The channel properties given to open are not looked at. */
static int dma_open(struct sdev *d, int ch)
{
	int rc = dma_check(d, ch);

	if (rc != ApiDmaChannelUnavailable) return rc == ApiSuccess ? ApiDmaChannelUnavailable : rc;
	d->ch[ch].open = 1;
	d->ch[ch].paused = 0;
	return ApiSuccess;
}

static int dma_close(struct sdev *d, int ch)
{
	int rc = dma_check(d, ch);

	if (rc == ApiSuccess) d->ch[ch].open = 0;
	return rc;
}

static int dma_status(struct sdev *d, int ch)
{
	int rc = dma_check(d, ch);

	if (rc != ApiSuccess) return rc;
	return d->ch[ch].paused ? ApiDmaPaused : ApiDmaDone;
}

/* pause: 1 pauses, 0 resumes or aborts, -1 leaves the channel as it is. */
static int dma_control(struct sdev *d, int ch, int pause)
{
	int rc = dma_check(d, ch);

	if (rc == ApiSuccess && pause >= 0) d->ch[ch].paused = pause;
	return rc;
}

/* Copies count bytes from the BAR 3 window at local into the caller's buffer at dst. */
static int dma_transfer(struct sdev *d, int ch, uint64_t dst, uint32_t local, uint32_t count)
{
	int rc = dma_check(d, ch);
	long pg = sysconf(_SC_PAGESIZE);
	uintptr_t start = (uintptr_t)dst & ~(uintptr_t)(pg - 1);
	uint8_t *out = (uint8_t *)(uintptr_t)dst, *win;
	uint32_t n = 0;

	if (rc != ApiSuccess) return rc;
	if (d->ch[ch].paused) return ApiDmaPaused;
	if (!count) return ApiSuccess;
	if (!dst) return ApiNullParam;
	/* the buffer must be mapped, as the driver's page lock would check */
	if (msync((void *)start, (uintptr_t)dst + count - start, MS_ASYNC) != 0) return ApiDmaSglPagesLockError;
	win = d->bar[DMA_BAR];
	if (win && local < BARSIZE) {
		n = count < BARSIZE - local ? count : BARSIZE - local;
		memcpy(out, win + local, n);
	}
	memset(out + n, 0, count - n);
	return ApiSuccess;
}

/* ------------------------------------------------------------------------------------------ */
#if PLXSTUB_API == 35 || PLXSTUB_API == 44
/* 3.5 and 4.4: the device is named by a location and opened as an int handle. */

#if PLXSTUB_API == 35
#define SERIAL_LEN 12
typedef struct {
	uint32_t PciAddrLow, PciAddrHigh, LocalAddr, DestAddr, TransferCount, NextSglPtr;
	int32_t Flags;
} DMA_TRANSFER_ELEMENT;
#else
#define SERIAL_LEN 20
typedef struct {
	uint32_t PciAddrLow, FILLFORUNION, PciAddrHigh, LocalAddr, TransferCount;
	int32_t Flags;
} DMA_TRANSFER_ELEMENT;
#endif

typedef struct {
	uint8_t BusNumber, SlotNumber;
	int16_t DeviceId, VendorId;
	uint8_t SerialNumber[SERIAL_LEN];
} DEVICE_LOCATION;

typedef struct { int32_t Value1, Value2, DmaChannelPriority; } DMA_CHANNEL_DESC;

#define FIND_AMOUNT_MATCHED 80001
#define HDEV(h) handle_dev((uint32_t)(h))

/* These versions report a bad handle as such. */
static int hrc(int rc) { return rc == ApiInvalidDeviceInfo ? ApiInvalidHandle : rc; }

static struct want loc_want(const DEVICE_LOCATION *l)
{
	struct want w = {
		l->BusNumber == 0xFF ? -1 : l->BusNumber, l->SlotNumber == 0xFF ? -1 : l->SlotNumber, -1,
		l->VendorId == -1 ? -1 : (uint16_t)l->VendorId, l->DeviceId == -1 ? -1 : (uint16_t)l->DeviceId,
		-1, -1, -1
	};
	return w;
}

/* With *pRequestLimit 80001 it gives the number of matching devices there; else it fills the
 * location of match number *pRequestLimit. */
int PlxPciDeviceFind(DEVICE_LOCATION *loc, int64_t *pRequestLimit)
{
	struct want w;
	int i, rc = ApiSuccess;

	if (!loc || !pRequestLimit) return ApiNullParam;
	LOCK;
	load();
	w = loc_want(loc);
	if (*pRequestLimit == FIND_AMOUNT_MATCHED)
		*pRequestLimit = count_dev(&w);
	else if (*pRequestLimit < 0 || (i = find_dev(&w, (int)*pRequestLimit)) < 0)
		rc = ApiInvalidDeviceInfo;
	else {
		loc->BusNumber = devs[i].bus;
		loc->SlotNumber = devs[i].slot;
		loc->DeviceId = (int16_t)devs[i].device;
		loc->VendorId = (int16_t)devs[i].vendor;
	}
	UNLOCK;
	return rc;
}

int PlxPciDeviceOpen(DEVICE_LOCATION *loc, int32_t *pHandle)
{
	struct want w;
	int i, rc = ApiSuccess;

	if (!loc || !pHandle) return ApiNullParam;
	LOCK;
	load();
	w = loc_want(loc);
	if ((i = find_dev(&w, 0)) < 0) rc = ApiInvalidDeviceInfo;
	else if (!(*pHandle = handle_new(i))) rc = ApiInsufficientResources;
	UNLOCK;
	return rc;
}

int PlxPciDeviceClose(int32_t h)
{
	int rc = ApiSuccess;

	LOCK;
	if (HDEV(h)) hdev[h - 1] = 0;
	else rc = ApiInvalidHandle;
	UNLOCK;
	return rc;
}

void PlxPciBoardReset(int32_t h)
{
	LOCK;
	dev_reset(HDEV(h));
	UNLOCK;
}

int PlxPciBarMap(int32_t h, uint8_t BarIndex, int32_t *pVa)
{
	uint8_t *va;
	int rc;

	if (!pVa) return ApiNullParam;
	LOCK;
	rc = bar_map(HDEV(h), BarIndex, &va);
	if (rc == ApiSuccess) *pVa = (int32_t)(intptr_t)va;
	UNLOCK;
	return hrc(rc);
}

int PlxPciBarUnmap(int32_t h, int32_t *pVa)
{
	if (!pVa) return ApiNullParam;
	return hrc(LOCKED(bar_unmap(HDEV(h), (uint8_t *)(intptr_t)*pVa)));
}

int PlxPciConfigRegisterRead(uint8_t bus, uint8_t slot, int16_t offset, int *pRet)
{
	return (int)LOCKED(cfg_read_at(bus, slot, 0, offset, pRet));
}

int PlxSerialEepromPresent(int32_t h, int *pRet)
{
	int r = LOCKED(ee_present(HDEV(h), pRet));

	if (pRet && *pRet == ApiInvalidDeviceInfo) *pRet = ApiInvalidHandle;
	return r;
}

#if PLXSTUB_API == 35
/* Block read and write of the EEPROM image from its start; the type is not looked at. */
static int ee_block(int32_t h, uint8_t *buf, int size, int write)
{
	struct sdev *d;
	int rc = ApiSuccess;

	if (!buf) return ApiNullParam;
	LOCK;
	d = HDEV(h);
	if (!d) rc = ApiInvalidHandle;
	else if (!d->has_ee) rc = ApiFailed;
	else if (size < 0 || size > EESIZE) rc = ApiInvalidSize;
	else if (write) memcpy(d->ee, buf, size);
	else memcpy(buf, d->ee, size);
	UNLOCK;
	return rc;
}

int PlxSerialEepromRead(int32_t h, int type, uint8_t *pBuff, int size)
{
	(void)type;
	return ee_block(h, pBuff, size, 0);
}

int PlxSerialEepromWrite(int32_t h, int type, uint8_t *pBuff, int size)
{
	(void)type;
	return ee_block(h, pBuff, size, 1);
}
#else
int PlxSerialEepromReadByOffset(int32_t h, int16_t offset, uint32_t *pValue)
{
	return hrc(LOCKED(ee_read(HDEV(h), offset, pValue)));
}

int PlxSerialEepromWriteByOffset(int32_t h, int16_t offset, uint32_t value)
{
	return hrc(LOCKED(ee_write(HDEV(h), offset, value)));
}
#endif

/* The channel is the C# eDMA_CHANNEL value (0..7). The command numbering of these versions is
 * not known here, so a control command only reports whether the channel is open. */
int PlxDmaSglChannelOpen(int32_t h, int ch, DMA_CHANNEL_DESC *pDesc)
{
	if (!pDesc) return ApiNullParam;
	return hrc(LOCKED(dma_open(HDEV(h), ch)));
}

int PlxDmaSglChannelClose(int32_t h, int ch)
{
	return hrc(LOCKED(dma_close(HDEV(h), ch)));
}

int PlxDmaStatus(int32_t h, int ch)
{
	return hrc(LOCKED(dma_status(HDEV(h), ch)));
}

int PlxDmaControl(int32_t h, int ch, int cmd)
{
	(void)cmd;
	return hrc(LOCKED(dma_control(HDEV(h), ch, -1)));
}

int PlxDmaSglTransfer(int32_t h, int ch, DMA_TRANSFER_ELEMENT *pTrans, int returnImmediate)
{
	(void)returnImmediate;
	if (!pTrans) return ApiNullParam;
	return hrc(LOCKED(dma_transfer(HDEV(h), ch, (uint64_t)pTrans->PciAddrHigh << 32 | pTrans->PciAddrLow,
				      pTrans->LocalAddr, pTrans->TransferCount)));
}

/* ------------------------------------------------------------------------------------------ */
#else
/* 5.2.1, 6.3.1 and 7.1: the device is named by a key and opened into a device object. */

#if PLXSTUB_API == 521
typedef struct {
	uint32_t IsValidTag;
	int8_t bus, slot, function;
	uint16_t VendorId, DeviceId, SubVendorId, SubDeviceId;
	int8_t Revision, ApiIndex, DeviceNumber;
} DEVICE_KEY;
typedef struct { uint32_t IsValidTag; int32_t ApiMethod; DEVICE_KEY Key; void *hDevice; } DEVICE_OBJECT;
typedef struct { int32_t Value1; } DMA_CHANNEL_PROP;
typedef struct { uint32_t PciAddrLow, PciAddrHigh, FILLFORUNION, LocalAddr, ByteCount, Flags; } DMA_PARAMS;
typedef int8_t DEVNUM;
#define DMA_ADDR(p) ((uint64_t)(p)->PciAddrHigh << 32 | (p)->PciAddrLow)
#define CMD_PAUSE(c) ((c) == 0 ? 1 : (c) == 1 || (c) == 2 ? 0 : -2)	/* Pause, Resume, Abort */
#elif PLXSTUB_API == 631
typedef struct {
	uint32_t IsValidTag;
	int8_t bus, slot, function;
	uint16_t VendorId, DeviceId, SubVendorId, SubDeviceId;
	int8_t Revision;
	uint16_t PlxChip;
	int8_t PlxRevision, ApiIndex, DeviceNumber, ApiMode, PlxPort, NTPortType, NTPortNum;
	uint32_t ApiInternal0, ApiInternal1;
} DEVICE_KEY;
typedef struct { uint32_t IsValidTag; DEVICE_KEY Key; void *hDevice; } DEVICE_OBJECT;
typedef struct { int32_t Flags8600; uint8_t DescriptorPoolTime, MaxDescriptorFetch; uint16_t ReadReqDelayClocks; int32_t Value1; } DMA_CHANNEL_PROP;
typedef struct { uint64_t UserVa, AddrSource, AddrDest, PciAddr; uint32_t LocalAddr, ByteCount; int32_t Direction; uint32_t Flags; } DMA_PARAMS;
typedef int8_t DEVNUM;
#define DMA_ADDR(p) ((p)->UserVa)
#define CMD_PAUSE(c) ((c) == 0 || (c) == 1 ? 1 : (c) == 2 || (c) == 3 ? 0 : -2)	/* Pause, PauseImmediate, Resume, Abort */
#elif PLXSTUB_API == 710
/* Layout of ALPLX_71. ALPLX71_8111 and GenericALPLX_71 declare other key layouts for the same
 * DLL; the fields they pass (location and IDs at offsets 4..17) are read alike, find writes
 * nothing past offset 24, and the handle sits in the object's first word, so they work too. */
typedef struct {
	uint32_t IsValidTag;
	int8_t domain, bus, slot, function;
	uint16_t VendorId, DeviceId, SubVendorId, SubDeviceId;
	int8_t Revision;
	uint16_t PlxChip;
	int8_t PlxRevision, PlxFamily, ApiIndex, DeviceNumber, ApiMode, PlxPort, NTPortType, NTPortNum, DeviceMode;
	uint32_t ApiInternal0, ApiInternal1;
} DEVICE_KEY;
typedef struct { uint32_t IsValidTag; DEVICE_KEY Key; void *hDevice; } DEVICE_OBJECT;
typedef struct {	/* as ALPLX_71 declares it: 14 bytes */
	uint8_t Flags8000_1, Flags8000_2, Flags8000_3, Flags8000_4, Flags8000_5, DescriptorPoolTime, MaxDescriptorFetch;
	uint16_t ReadReqDelayClocks;
	uint8_t Flags9000_1, Flags9000_2, Flags9000_3;
} DMA_CHANNEL_PROP;
typedef struct { uint64_t UserVa, AddrSource, AddrDest, PciAddr; uint32_t LocalAddr, ByteCount; uint8_t Direction, Flags; } DMA_PARAMS;
typedef uint16_t DEVNUM;
#define DMA_ADDR(p) ((p)->UserVa)
#define CMD_PAUSE(c) ((c) == 0 || (c) == 1 ? 1 : (c) == 2 || (c) == 3 ? 0 : -2)
#else
#error "unknown PLXSTUB_API"
#endif

#define B8(x) ((x) == -1 ? -1 : (uint8_t)(x))	/* a signed byte field, -1 = any */
#define ODEV(o) obj_dev(o)

static struct want key_want(const DEVICE_KEY *k)
{
	struct want w = {
		B8(k->bus), B8(k->slot), B8(k->function),
		k->VendorId == 0xFFFF ? -1 : k->VendorId, k->DeviceId == 0xFFFF ? -1 : k->DeviceId,
		k->SubVendorId == 0xFFFF ? -1 : k->SubVendorId, k->SubDeviceId == 0xFFFF ? -1 : k->SubDeviceId,
		B8(k->Revision)
	};
	return w;
}

/* Fills in the key of device i, as the driver reports it. */
static void key_fill(DEVICE_KEY *k, int i)
{
	struct sdev *d = &devs[i];

	k->bus = (int8_t)d->bus;
	k->slot = (int8_t)d->slot;
	k->function = 0;
	k->VendorId = d->vendor;
	k->DeviceId = d->device;
	k->SubVendorId = d->subvendor;
	k->SubDeviceId = d->subdevice;
	k->Revision = (int8_t)d->rev;
	k->ApiIndex = (int8_t)d->apiindex;
	k->DeviceNumber = (int8_t)i;
#if PLXSTUB_API != 521
	k->PlxChip = d->chip;
	k->PlxRevision = 0;
	k->ApiMode = 0;
#endif
#if PLXSTUB_API == 710
	k->domain = 0;
	k->PlxFamily = (int8_t)d->family;
#endif
}

static struct sdev *obj_dev(const DEVICE_OBJECT *o)
{
	return o && (o->IsValidTag & 0xFFFF0000u) == OBJ_TAG ? handle_dev(o->IsValidTag & 0xFFFF) : NULL;
}

/* Fills the key with match number DeviceNumber. */
int PlxPci_DeviceFind(DEVICE_KEY *pKey, DEVNUM DeviceNumber)
{
	struct want w;
	int i, rc = ApiSuccess;

	if (!pKey) return ApiNullParam;
	LOCK;
	load();
	w = key_want(pKey);
	if ((int)DeviceNumber < 0 || (i = find_dev(&w, DeviceNumber)) < 0) rc = ApiInvalidDeviceInfo;
	else key_fill(pKey, i);
	UNLOCK;
	return rc;
}

/* Opens the first device that matches the key; the object's IsValidTag carries the handle. */
int PlxPci_DeviceOpen(DEVICE_KEY *pKey, DEVICE_OBJECT *pObj)
{
	struct want w;
	int i, h, rc = ApiSuccess;

	if (!pKey || !pObj) return ApiNullParam;
	LOCK;
	load();
	w = key_want(pKey);
	if ((i = find_dev(&w, 0)) < 0) rc = ApiInvalidDeviceInfo;
	else if (!(h = handle_new(i))) rc = ApiInsufficientResources;
	else {
		memset(pObj, 0, sizeof *pObj);
		pObj->IsValidTag = OBJ_TAG | (uint32_t)h;
		key_fill(&pObj->Key, i);
		pObj->hDevice = (void *)(intptr_t)h;
	}
	UNLOCK;
	return rc;
}

int PlxPci_DeviceClose(DEVICE_OBJECT *pObj)
{
	int rc = ApiSuccess;

	LOCK;
	if (ODEV(pObj)) {
		hdev[(pObj->IsValidTag & 0xFFFF) - 1] = 0;
		pObj->IsValidTag = 0;
	} else
		rc = ApiInvalidDeviceInfo;
	UNLOCK;
	return rc;
}

void PlxPci_DeviceReset(DEVICE_OBJECT *pObj)
{
	LOCK;
	dev_reset(ODEV(pObj));
	UNLOCK;
}

int PlxPci_PciBarMap(DEVICE_OBJECT *pObj, int8_t BarIndex, uintptr_t *pVa)
{
	if (!pVa) return ApiNullParam;
	return LOCKED(bar_map(ODEV(pObj), BarIndex, (uint8_t **)pVa));
}

int PlxPci_PciBarUnmap(DEVICE_OBJECT *pObj, uintptr_t *pVa)
{
	if (!pVa) return ApiNullParam;
	return LOCKED(bar_unmap(ODEV(pObj), (uint8_t *)*pVa));
}

int PlxPci_PciRegisterRead(int8_t bus, int8_t slot, int8_t function, int16_t offset, int *pRet)
{
	return (int)LOCKED(cfg_read_at((uint8_t)bus, (uint8_t)slot, (uint8_t)function, offset, pRet));
}

int PlxPci_PciRegisterReadFast(DEVICE_OBJECT *pObj, int16_t offset, int *pRet)
{
	return (int)LOCKED(cfg_read(ODEV(pObj), offset, pRet));
}

int PlxPci_PciRegisterWriteFast(DEVICE_OBJECT *pObj, int16_t offset, int32_t value)
{
	return LOCKED(cfg_write(ODEV(pObj), offset, (uint32_t)value));
}

int PlxPci_EepromPresent(DEVICE_OBJECT *pObj, int *pRet)
{
	return LOCKED(ee_present(ODEV(pObj), pRet));
}

int PlxPci_EepromReadByOffset(DEVICE_OBJECT *pObj, int16_t offset, uint32_t *pValue)
{
	return LOCKED(ee_read(ODEV(pObj), offset, pValue));
}

int PlxPci_EepromWriteByOffset(DEVICE_OBJECT *pObj, int16_t offset, uint32_t value)
{
	return LOCKED(ee_write(ODEV(pObj), offset, value));
}

int PlxPci_DmaChannelOpen(DEVICE_OBJECT *pObj, int8_t Channel, DMA_CHANNEL_PROP *pProp)
{
	(void)pProp;
	return LOCKED(dma_open(ODEV(pObj), Channel));
}

int PlxPci_DmaChannelClose(DEVICE_OBJECT *pObj, int8_t Channel)
{
	return LOCKED(dma_close(ODEV(pObj), Channel));
}

int PlxPci_DmaStatus(DEVICE_OBJECT *pObj, int8_t Channel)
{
	return LOCKED(dma_status(ODEV(pObj), Channel));
}

int PlxPci_DmaControl(DEVICE_OBJECT *pObj, int8_t Channel, int Command)
{
	int pause = CMD_PAUSE(Command);

	if (pause == -2) return ApiDmaCommandInvalid;
	return LOCKED(dma_control(ODEV(pObj), Channel, pause));
}

/* The direction is not looked at: the transfer always reads the device's window. */
int PlxPci_DmaTransferUserBuffer(DEVICE_OBJECT *pObj, int8_t Channel, DMA_PARAMS *pParams, uint64_t Timeout)
{
	(void)Timeout;
	if (!pParams) return ApiNullParam;
	return LOCKED(dma_transfer(ODEV(pObj), Channel, DMA_ADDR(pParams), pParams->LocalAddr, pParams->ByteCount));
}

#if PLXSTUB_API == 710
/* ALPLX_71 opens the channel without properties and then reads and writes them. */
_Static_assert(sizeof(DMA_CHANNEL_PROP) == 14, "DMA_CHANNEL_PROP_71 layout");
static int dma_prop(struct sdev *d, int ch, DMA_CHANNEL_PROP *pProp, int set)
{
	if (!d) return ApiInvalidDeviceInfo;
	if (!pProp) return ApiNullParam;
	if (ch < 0 || ch >= NCHAN) return ApiDmaChannelInvalid;
	if (set) memcpy(d->ch[ch].prop, pProp, sizeof *pProp);
	else memcpy(pProp, d->ch[ch].prop, sizeof *pProp);
	return ApiSuccess;
}

int PlxPci_DmaGetProperties(DEVICE_OBJECT *pObj, int8_t Channel, DMA_CHANNEL_PROP *pProp)
{
	return LOCKED(dma_prop(ODEV(pObj), Channel, pProp, 0));
}

int PlxPci_DmaSetProperties(DEVICE_OBJECT *pObj, int8_t Channel, DMA_CHANNEL_PROP *pProp)
{
	return LOCKED(dma_prop(ODEV(pObj), Channel, pProp, 1));
}
#endif
#endif
