/* Stand-in for the Elgin E1 SDK (E1_Impressora01.dll): the functions Printer/ElginI9.cs imports.
   The printer is the setting TOTEM_E1_TARGET: a port (TCP to 127.0.0.1) or a file path; each call
   writes the ESC/POS the SDK would send. Returns 0 on success, negative on error (as the SDK). */
#include <arpa/inet.h>
#include <fcntl.h>
#include <poll.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

static int fd = -1, tcp = 0;
static pthread_mutex_t trava = PTHREAD_MUTEX_INITIALIZER;

static int envia(const void *b, size_t n) {
    if (fd < 0) return -4;
    const char *p = b;
    while (n > 0) {
        ssize_t r = tcp ? send(fd, p, n, MSG_NOSIGNAL) : write(fd, p, n);
        if (r <= 0) { close(fd); fd = -1; return -4; }
        p += r; n -= (size_t)r;
    }
    return 0;
}

static int comando(const void *b, size_t n) {
    pthread_mutex_lock(&trava);
    int r = envia(b, n);
    pthread_mutex_unlock(&trava);
    return r;
}

int AbreConexaoImpressora(int tipo, const char *modelo, const char *conexao, int parametro) {
    const char *destino = getenv("TOTEM_E1_TARGET");
    if (!destino || !*destino) return -2;
    pthread_mutex_lock(&trava);
    if (fd >= 0) close(fd);
    char *fim; long porta = strtol(destino, &fim, 10);
    tcp = *fim == 0;
    if (tcp) {
        struct sockaddr_in a = { .sin_family = AF_INET, .sin_port = htons((unsigned short)porta) };
        a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
        fd = socket(AF_INET, SOCK_STREAM, 0);
        if (connect(fd, (struct sockaddr *)&a, sizeof a) != 0) { close(fd); fd = -1; }
    } else fd = open(destino, O_WRONLY | O_APPEND | O_CREAT, 0644);
    int r = fd < 0 ? -3 : 0;
    pthread_mutex_unlock(&trava);
    return r;
}

int FechaConexaoImpressora(void) {
    pthread_mutex_lock(&trava);
    if (fd >= 0) close(fd);
    fd = -1;
    pthread_mutex_unlock(&trava);
    return 0;
}

int InicializaImpressora(void) { return comando("\x1b@", 2); }

int AvancaPapel(int linhas) {
    unsigned char c[] = { 0x1b, 'd', (unsigned char)linhas };
    return comando(c, 3);
}

int Corte(int avanco) {
    unsigned char c[] = { 0x1d, 'V', 65, (unsigned char)avanco };
    return comando(c, 4);
}

/* posicao 0/1/2 = esquerda/centro/direita; stilo 2 = sublinhado, 8 = negrito; tamanho = GS ! n */
int ImpressaoTexto(const char *dados, int posicao, int stilo, int tamanho) {
    unsigned char c[] = { 0x1b, 'a', (unsigned char)posicao, 0x1b, 'E', (stilo & 8) ? 1 : 0,
                          0x1b, '-', (stilo & 2) ? 1 : 0, 0x1d, '!', (unsigned char)tamanho };
    pthread_mutex_lock(&trava);
    int r = envia(c, sizeof c);
    if (r == 0) r = envia(dados, strlen(dados));
    pthread_mutex_unlock(&trava);
    return r;
}

int ImpressaoQRCode(const char *dados, int tamanho, int nivelCorrecao) {
    size_t n = strlen(dados) + 3;
    unsigned char c[] = { 0x1d, '(', 'k', 4, 0, 49, 65, 50, 0, 0x1d, '(', 'k', 3, 0, 49, 67, (unsigned char)tamanho,
                          0x1d, '(', 'k', 3, 0, 49, 69, (unsigned char)(47 + nivelCorrecao),
                          0x1d, '(', 'k', (unsigned char)n, (unsigned char)(n >> 8), 49, 80, 48 };
    unsigned char fim[] = { 0x1d, '(', 'k', 3, 0, 49, 81, 48 };
    pthread_mutex_lock(&trava);
    int r = envia(c, sizeof c);
    if (r == 0) r = envia(dados, n - 3);
    if (r == 0) r = envia(fim, sizeof fim);
    pthread_mutex_unlock(&trava);
    return r;
}

/* param 2 = tampa, 3 = papel: pergunta com DLE EOT n (2 e 4) e traduz a resposta:
   0 normal, 3 tampa aberta, 7 sem papel, 8 papel acabando, 99 outros (sem resposta); -4 sem conexão */
int StatusImpressora(int param) {
    unsigned char c[] = { 0x10, 0x04, (unsigned char)(param == 2 ? 2 : 4) }, r = 0;
    pthread_mutex_lock(&trava);
    int e = envia(c, 3);
    if (e == 0 && tcp) {
        struct pollfd p = { .fd = fd, .events = POLLIN };
        if (poll(&p, 1, 1000) != 1 || recv(fd, &r, 1, 0) != 1) e = 99;
    }
    pthread_mutex_unlock(&trava);
    if (e) return e;
    if (param == 2) return (r & 0x04) ? 3 : 0;
    return (r & 0x60) ? 7 : (r & 0x0c) ? 8 : 0;
}
