/*
 * Stand-in for the USBXpress driver (SiUSBXp.dll) and the two nRF24L01 evaluation boards behind
 * it, built as libSiUSBXp.so. No driver or board exists on this machine, so this library plays
 * both: each opened board answers the command frames Fox sends (codes 0x01 to 0x26) from its own
 * state, with a nRF24L01 behind its SPI, 16 KB of flash and a communication mode in which an RX
 * board sees the TX board's link come and go.
 */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>

#define NBOARDS 2
#define SI_SUCCESS 0
#define SI_INVALID_HANDLE 1
#define SI_READ_TIMED_OUT 13
#define SI_DEVICE_NOT_FOUND 0xFF

enum { CONFIG, EN_AA, EN_RXADDR, SETUP_AW, SETUP_RETR, RF_CH, RF_SETUP, STATUS, OBSERVE_TX, CD,
	RX_ADDR_P0, RX_ADDR_P1, TX_ADDR = 0x10, RX_PW_P0, FIFO_STATUS = 0x17, NREGS };

typedef struct {
	uint8_t reg[NREGS][5];
	uint8_t csn, ce, cmd;
	int pos;
	uint8_t tx[3][32], txLen[3], reuse;
	int txCount, txSlot;
	uint8_t rx[3][32], rxLen[3], rxPipe[3];
	int rxCount;
} Chip;

typedef struct {
	int powered, open, number;
	Chip chip;
	uint8_t queue[1024];
	uint32_t queued;
	uint8_t channelTable[16], pipeAgility[6], freqAgility, useButtons, timer;
	uint8_t txPayload[64], txPayloadLen;
	uint8_t spiSelect, testMode, sweep[3], leds[256];
	uint8_t flash[0x4000], flashBuf[512];
	uint8_t commMode, linked, linkRecord[4];
	struct timespec rxStart;
} Board;

static Board boards[NBOARDS];

static int Width(int r) { return r == RX_ADDR_P0 || r == RX_ADDR_P1 || r == TX_ADDR ? 5 : 1; }

static void PowerOn(Board *b)
{
	static const uint8_t resetRegs[] = { 0x08, 0x3F, 0x03, 0x03, 0x03, 0x02, 0x0F, 0x0E };
	Chip *c = &b->chip;
	memset(c, 0, sizeof *c);
	for (int r = 0; r < (int)sizeof resetRegs; r++) c->reg[r][0] = resetRegs[r];
	memset(c->reg[RX_ADDR_P0], 0xE7, 5);
	memset(c->reg[RX_ADDR_P1], 0xC2, 5);
	for (int p = 2; p < 6; p++) c->reg[RX_ADDR_P0 + p][0] = 0xC1 + p;
	memset(c->reg[TX_ADDR], 0xE7, 5);
	// The board's firmware starts the chip with 32-byte payloads on every pipe.
	for (int p = 0; p < 6; p++) c->reg[RX_PW_P0 + p][0] = 32;
	c->csn = 1;
	b->queued = 0;
	memset(b->channelTable, 0, sizeof b->channelTable);
	memset(b->pipeAgility, 0, sizeof b->pipeAgility);
	b->freqAgility = b->useButtons = b->timer = 0;
	b->txPayloadLen = 32;
	memset(b->txPayload, 0, sizeof b->txPayload);
	b->spiSelect = b->testMode = b->linked = 0;
	memset(b->sweep, 0, sizeof b->sweep);
	memset(b->leds, 0, sizeof b->leds);
	memset(b->linkRecord, 0, sizeof b->linkRecord);
	b->commMode = 2;
}

static Board *Valid(void *h)
{
	Board *b = h;
	if (b < boards || b >= boards + NBOARDS || !b->open) return NULL;
	return b;
}

static void Reply(Board *b, const uint8_t *p, uint32_t n)
{
	if (b->queued + n > sizeof b->queue) return;
	memcpy(b->queue + b->queued, p, n);
	b->queued += n;
}

static void Reply1(Board *b, uint8_t v) { Reply(b, &v, 1); }

static void Reply2(Board *b, unsigned v) { uint8_t p[2] = { v >> 8, v & 0xFF }; Reply(b, p, 2); }

static uint8_t Status(Chip *c)
{
	return (c->reg[STATUS][0] & 0x70) | (c->rxCount ? c->rxPipe[0] << 1 : 0x0E) | (c->txCount == 3);
}

static uint8_t FifoStatus(Chip *c)
{
	return (c->reuse << 6) | ((c->txCount == 3) << 5) | ((c->txCount == 0) << 4) |
		((c->rxCount == 3) << 1) | (c->rxCount == 0);
}

static int Active(Chip *c) { return (c->reg[CONFIG][0] & 2) && c->ce; }

static void WriteReg(Chip *c, int r, int i, uint8_t v)
{
	// Registers take writes in power down and standby only, not while CE holds the chip active.
	if (Active(c) || r >= NREGS || i >= Width(r)) return;
	if (r == STATUS) c->reg[STATUS][0] &= ~(v & 0x70);
	else if (r == RF_CH) { c->reg[RF_CH][0] = v & 0x7F; c->reg[OBSERVE_TX][0] &= 0x0F; }
	else if (r != OBSERVE_TX && r != CD && r != FIFO_STATUS) c->reg[r][i] = v;
}

static uint8_t SpiByte(Chip *c, uint8_t v)
{
	if (c->csn) return 0xFF;
	if (c->pos < 0) {
		c->cmd = v;
		c->pos = 0;
		c->txSlot = -1;
		if (v == 0xE1) { c->txCount = 0; c->reuse = 0; }
		if (v == 0xE2) c->rxCount = 0;
		if (v == 0xE3) c->reuse = 1;
		if (v == 0xA0 && c->txCount < 3) { c->txSlot = c->txCount++; c->txLen[c->txSlot] = 0; c->reuse = 0; }
		return Status(c);
	}
	int i = c->pos++;
	if (c->cmd < 0x20) {
		int r = c->cmd & 0x1F;
		if (r == STATUS) return Status(c);
		if (r == FIFO_STATUS) return FifoStatus(c);
		return r < NREGS && i < Width(r) ? c->reg[r][i] : 0;
	}
	if (c->cmd < 0x40) WriteReg(c, c->cmd & 0x1F, i, v);
	else if (c->cmd == 0xA0 && c->txSlot >= 0 && i < 32) { c->tx[c->txSlot][i] = v; c->txLen[c->txSlot] = i + 1; }
	else if (c->cmd == 0x61 && c->rxCount) return i < c->rxLen[0] ? c->rx[0][i] : 0;
	return 0;
}

static void ChipSelect(Chip *c, uint8_t v)
{
	if (!v) { c->csn = 0; c->pos = -1; return; }
	// A payload read that clocked out data takes the payload off the RX FIFO when it ends.
	if (!c->csn && c->cmd == 0x61 && c->pos > 0 && c->rxCount) {
		c->rxCount--;
		memmove(c->rx[0], c->rx[1], sizeof c->rx[0] * 2);
		memmove(c->rxLen, c->rxLen + 1, 2);
		memmove(c->rxPipe, c->rxPipe + 1, 2);
	}
	c->csn = 1;
}

/* The pipe of rx whose address, at rx's width, is tx's TX_ADDR; -1 when none is enabled. */
static int MatchingPipe(Chip *rx, Chip *tx)
{
	int aw = (rx->reg[SETUP_AW][0] & 3) + 2;
	if (rx->reg[RF_CH][0] != tx->reg[RF_CH][0] || aw != (tx->reg[SETUP_AW][0] & 3) + 2) return -1;
	for (int p = 0; p < 6; p++) {
		uint8_t addr[5];
		memcpy(addr, rx->reg[p < 2 ? RX_ADDR_P0 + p : RX_ADDR_P1], 5);
		if (p >= 2) addr[0] = rx->reg[RX_ADDR_P0 + p][0];
		if ((rx->reg[EN_RXADDR][0] >> p & 1) && !memcmp(addr, tx->reg[TX_ADDR], aw)) return p;
	}
	return -1;
}

static unsigned Millis(struct timespec *since)
{
	struct timespec now;
	clock_gettime(CLOCK_MONOTONIC, &now);
	return (unsigned)((now.tv_sec - since->tv_sec) * 1000 + (now.tv_nsec - since->tv_nsec) / 1000000);
}

/* What passes over the air between the two boards, evaluated after every command frame. */
static void Air(void)
{
	for (int i = 0; i < NBOARDS; i++) {
		Board *rb = &boards[i], *tb = &boards[1 - i];
		Chip *rx = &rb->chip, *tx = &tb->chip;
		int txOn = tb->powered && Active(tx) && !(tx->reg[CONFIG][0] & 1);
		int rxOn = Active(rx) && (rx->reg[CONFIG][0] & 1);
		rx->reg[CD][0] = rxOn && txOn && rx->reg[RF_CH][0] == tx->reg[RF_CH][0];
		// A payload leaves the TX FIFO when an active receiver takes it or when no ack is awaited;
		// with auto ack and no receiver the chip retries and stops at MAX_RT.
		if (txOn && tx->txCount && !(tx->reg[STATUS][0] & 0x10)) {
			int p = rxOn ? MatchingPipe(rx, tx) : -1;
			if (p >= 0 && rx->rxCount < 3) {
				memcpy(rx->rx[rx->rxCount], tx->tx[0], 32);
				rx->rxLen[rx->rxCount] = tx->txLen[0];
				rx->rxPipe[rx->rxCount++] = p;
				rx->reg[STATUS][0] |= 0x40;
			}
			if (p < 0 && (tx->reg[EN_AA][0] & 1)) {
				uint8_t plos = tx->reg[OBSERVE_TX][0] >> 4;
				tx->reg[OBSERVE_TX][0] = (plos < 15 ? plos + 1 : 15) << 4 | (tx->reg[SETUP_RETR][0] & 0x0F);
				tx->reg[STATUS][0] |= 0x10;
			} else {
				tx->reg[OBSERVE_TX][0] &= 0xF0;
				tx->reg[STATUS][0] |= 0x20;
				if (!tx->reuse) {
					tx->txCount--;
					memmove(tx->tx[0], tx->tx[1], sizeof tx->tx[0] * 2);
					memmove(tx->txLen, tx->txLen + 1, 2);
				}
			}
		}
		// Communication mode: the RX board queues a record each time the link comes or goes.
		if (rb->commMode == 1) {
			uint8_t up = tb->powered && tb->commMode == 0 && MatchingPipe(rx, tx) >= 0;
			if (up != rb->linked) {
				unsigned t = Millis(&rb->rxStart);
				uint8_t rec[4] = { up ? 2 : 1, rx->reg[RF_CH][0], (t >> 8) & 0xFF, t & 0xFF };
				memcpy(rb->linkRecord, rec, 4);
				rb->linked = up;
				Reply(rb, rec, 4);
			}
		}
	}
}

static void RxData(Board *b)
{
	Board *tb = &boards[1 - (b - boards)];
	int p = b->commMode == 1 && b->linked ? MatchingPipe(&b->chip, &tb->chip) : -1;
	if (p < 0) { Reply1(b, 0); return; }
	Reply1(b, tb->txPayloadLen);
	Reply1(b, p);
	Reply(b, tb->txPayload, tb->txPayloadLen);
}

static void Command(Board *b, const uint8_t *f, uint32_t n)
{
	Chip *c = &b->chip;
	const char *env;
	switch (f[0]) {
	case 0x01: ChipSelect(c, f[1]); break;
	case 0x02: Reply1(b, SpiByte(c, f[1])); return;
	case 0x03: c->ce = f[1] & 1; break;
	case 0x04: Reply2(b, 0x0102); return;
	case 0x05: Reply1(b, b->number); return;
	case 0x06: b->leds[f[1]] = f[2]; break;
	case 0x07: memcpy(b->flashBuf + 32 * (f[1] & 15), f + 2, 32); break;
	case 0x08: Reply(b, b->flashBuf + 32 * (f[1] & 15), 32); return;
	case 0x09: memcpy(b->flash + 512 * (f[1] & 31), b->flashBuf, 512); break;
	case 0x0A: memcpy(b->flashBuf, b->flash + 512 * (f[1] & 31), 512); break;
	case 0x0B: PowerOn(b); return;
	case 0x0C: Reply1(b, b->flash[sizeof b->flash - 1]); return;
	case 0x0D: b->spiSelect = f[1]; break;
	case 0x0F: case 0x10:
		// A sweep starts from the low channel, transmitting (0x0F) or receiving (0x10).
		b->sweep[0] = f[0] - 0x0E; b->sweep[1] = f[1]; b->sweep[2] = f[2];
		c->reg[RF_CH][0] = f[2] & 0x7F;
		c->reg[CONFIG][0] = (c->reg[CONFIG][0] & 0xFE) | (f[0] == 0x10);
		break;
	case 0x11: b->sweep[0] = 0; break;
	case 0x12: b->useButtons = f[1]; b->timer = f[2]; break;
	case 0x13: Reply1(b, b->useButtons); Reply1(b, b->timer); return;
	case 0x14: b->pipeAgility[f[1] % 6] = f[2]; break;
	case 0x15: Reply1(b, b->pipeAgility[f[1] % 6]); return;
	case 0x16: memcpy(b->channelTable, f + 1, 16); break;
	case 0x17: Reply(b, b->channelTable, 16); return;
	case 0x18:
		if (f[1] + 2u != n) return;
		b->txPayloadLen = f[1];
		memcpy(b->txPayload, f + 2, f[1]);
		break;
	case 0x19:
		b->commMode = f[1] ? 1 : 0;
		b->linked = 0;
		clock_gettime(CLOCK_MONOTONIC, &b->rxStart);
		break;
	case 0x1A: env = getenv("FOX_TEMPERATURE"); Reply2(b, env ? atoi(env) : 3000); return;
	case 0x1B: env = getenv("FOX_VOLTAGE"); Reply2(b, env ? atoi(env) : 698); return;
	case 0x1C: b->testMode = f[1]; break;
	case 0x1D: RxData(b); return;
	case 0x1E: Reply1(b, b->txPayloadLen); Reply(b, b->txPayload, b->txPayloadLen); return;
	case 0x1F: c->reg[RX_PW_P0 + f[1] % 6][0] = f[2] & 0x3F; break;
	case 0x20: Reply1(b, c->reg[RX_PW_P0 + f[1] % 6][0]); return;
	case 0x21: b->freqAgility = f[1]; break;
	case 0x22: Reply1(b, b->freqAgility); return;
	case 0x23: c->ce = 0; c->csn = 1; break;
	case 0x24: b->commMode = 2; b->linked = 0; break;
	case 0x25: Reply1(b, b->commMode); return;
	case 0x26: Reply(b, b->linkRecord, 4); return;
	default: return;
	}
	Reply1(b, f[0]);
}

int SI_GetNumDevices(uint32_t *n) { *n = NBOARDS; return SI_SUCCESS; }

int SI_SetTimeouts(uint32_t readTimeout, uint32_t writeTimeout) { return SI_SUCCESS; }

int SI_Open(uint32_t index, void **handle)
{
	if (index >= NBOARDS) return SI_DEVICE_NOT_FOUND;
	Board *b = &boards[index];
	if (!b->powered) {
		PowerOn(b);
		b->powered = 1;
		b->number = index + 1;
		memset(b->flash, 0xFF, sizeof b->flash);
		memcpy(b->flash, "\x02\x02\x00", 3);
	}
	b->open = 1;
	*handle = b;
	return SI_SUCCESS;
}

int SI_Close(void **handle)
{
	Board *b = Valid(*handle);
	if (!b) return SI_INVALID_HANDLE;
	b->open = 0;
	return SI_SUCCESS;
}

int SI_Write(void *handle, void *buf, uint32_t n, uint32_t *written)
{
	Board *b = Valid(handle);
	if (!b) return SI_INVALID_HANDLE;
	uint8_t frame[64] = { 0 };
	memcpy(frame, buf, n < 64 ? n : 64);
	*written = n;
	Command(b, frame, n);
	Air();
	return SI_SUCCESS;
}

int SI_Read(void *handle, void *buf, uint32_t n, uint32_t *read)
{
	Board *b = Valid(handle);
	if (!b) return SI_INVALID_HANDLE;
	uint32_t k = n < b->queued ? n : b->queued;
	memcpy(buf, b->queue, k);
	memmove(b->queue, b->queue + k, b->queued - k);
	b->queued -= k;
	*read = k;
	return k < n ? SI_READ_TIMED_OUT : SI_SUCCESS;
}

int SI_CheckRXQueue(void *handle, uint32_t *queued, uint32_t *status)
{
	Board *b = Valid(handle);
	if (!b) return SI_INVALID_HANDLE;
	*queued = b->queued;
	*status = b->queued ? 2 : 0;
	return SI_SUCCESS;
}

int SI_FlushBuffers(void *handle, uint8_t tx, uint8_t rx)
{
	Board *b = Valid(handle);
	if (!b) return SI_INVALID_HANDLE;
	b->queued = 0;
	return SI_SUCCESS;
}
