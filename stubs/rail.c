/*
 * Stand-in for the rail controller (a device). It opens a pseudo-terminal, links it as COM<n> in
 * the working directory, and answers 12-byte frames (A5 5A, command, three shutter bytes, a zero,
 * a 24-bit big-endian value, CRC-16/MODBUS low byte first) as the controller does:
 *   0x40 / 0x41 move forward / backward: 5A A5 F5 / F6 once its pulses would have run
 *   0x20 stop: ends a move without its reply
 *   0x04 shutter: 5A A5 F7
 *   0x80 with flags: configuration (byte 3 0xFF selects the fast unit), no reply
 * Frames with a bad start or checksum are ignored. Each frame taken is logged to COM<n>.log.
 * A file COM<n>.button presses the controller's own shutter button (an F7 nobody asked for);
 * while a file COM<n>.mute exists it stops answering.
 * Usage: rail <n>   (ends on SIGINT or SIGTERM and removes its link)
 */
#define _XOPEN_SOURCE 700
#define _DEFAULT_SOURCE
#include <fcntl.h>
#include <poll.h>
#include <signal.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <termios.h>
#include <time.h>
#include <unistd.h>

static volatile sig_atomic_t stopping;
static void stop(int signal) { (void)signal; stopping = 1; }

static double now(void) {
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return t.tv_sec + t.tv_nsec / 1e9;
}

static int crc16(const unsigned char *data, int count) {
    int crc = 0xFFFF;
    for (int i = 0; i < count; i++) {
        crc ^= data[i];
        for (int bit = 0; bit < 8; bit++) crc = (crc & 1) ? (crc >> 1) ^ 0xA001 : crc >> 1;
    }
    return crc;
}

int main(int argc, char **argv) {
    if (argc != 2 || atoi(argv[1]) <= 0) { fprintf(stderr, "usage: rail <n>\n"); return 2; }
    char link_name[24], log_name[64], button_name[64], mute_name[64];
    snprintf(link_name, sizeof link_name, "COM%d", atoi(argv[1]));
    snprintf(log_name, sizeof log_name, "%s.log", link_name);
    snprintf(button_name, sizeof button_name, "%s.button", link_name);
    snprintf(mute_name, sizeof mute_name, "%s.mute", link_name);

    int master = posix_openpt(O_RDWR | O_NOCTTY);
    if (master < 0 || grantpt(master) || unlockpt(master)) { perror("pty"); return 1; }
    const char *slave_name = ptsname(master);
    /* Holding the slave open keeps the line raw and the master readable between the program's opens. */
    int slave = open(slave_name, O_RDWR | O_NOCTTY);
    struct termios raw;
    tcgetattr(slave, &raw);
    cfmakeraw(&raw);
    tcsetattr(slave, TCSANOW, &raw);
    unlink(link_name);
    if (symlink(slave_name, link_name)) { perror("symlink"); return 1; }
    signal(SIGINT, stop);
    signal(SIGTERM, stop);
    FILE *log = fopen(log_name, "a");
    setvbuf(log, NULL, _IOLBF, 0);
    fprintf(log, "ready %s -> %s\n", link_name, slave_name);
    printf("%s\n", link_name);
    fflush(stdout);

    unsigned char buffer[4096];
    int filled = 0, fast = 1, moving = 0, reply = 0;
    double done = 0, started = 0, rate = 0;
    long position = 0, pulses = 0, direction = 0;
    while (!stopping) {
        struct pollfd wait = { master, POLLIN, 0 };
        poll(&wait, 1, 5);
        int muted = access(mute_name, F_OK) == 0;
        if (access(button_name, F_OK) == 0) {
            unlink(button_name);
            fprintf(log, "button\n");
            if (!muted) write(master, "\x5A\xA5\xF7", 3);
        }
        if (moving && now() >= done) {
            moving = 0;
            position += direction * pulses;
            fprintf(log, "done position=%ld\n", position);
            if (!muted) { unsigned char answer[3] = { 0x5A, 0xA5, (unsigned char)reply }; write(master, answer, 3); }
        }
        if (!(wait.revents & POLLIN)) continue;
        int count = read(master, buffer + filled, sizeof buffer - filled);
        if (count <= 0) continue;
        filled += count;
        while (filled >= 12) {
            unsigned char *f = buffer;
            int crc = crc16(f, 10);
            if (f[0] != 0xA5 || f[1] != 0x5A || f[10] != (crc & 0xFF) || f[11] != (crc >> 8)) {
                memmove(buffer, buffer + 1, --filled);
                continue;
            }
            long value = (long)f[7] << 16 | f[8] << 8 | f[9];
            fprintf(log, "frame %02X %02X %02X %02X value=%ld%s\n", f[2], f[3], f[4], f[5], value, muted ? " (muted)" : "");
            if (f[2] == 0x40 || f[2] == 0x41) {
                /* The same speeds the program assumes: 3.546 mm/s fast, 0.211 mm/s slow, 6400 pulses/mm. */
                rate = 6400 * (fast ? 3.546 : 0.211);
                moving = 1;
                direction = f[2] == 0x40 ? 1 : -1;
                pulses = value;
                started = now();
                done = started + value / rate;
                reply = f[2] == 0x40 ? 0xF5 : 0xF6;
            } else if (f[2] == 0x20) {
                if (moving) {
                    position += direction * (long)((now() - started) * rate);
                    fprintf(log, "stopped position=%ld\n", position);
                }
                moving = 0;
            } else if (f[2] == 0x04) {
                if (!muted) write(master, "\x5A\xA5\xF7", 3);
            } else if ((f[2] & 0xF0) == 0x80) {
                fast = f[3] == 0xFF;
            }
            memmove(buffer, buffer + 12, filled -= 12);
        }
    }
    unlink(link_name);
    fprintf(log, "end\n");
    return 0;
}
