/* Remplaçant natif des points d'entrée Windows appelés par Cysazo (shell32, user32, dwmapi).
   Il n'y a pas de shell Windows ici : aucune icône de fichier (ShellIcon retombe alors sur
   l'icône d'application), pas de déplacement de fenêtre par le gestionnaire de fenêtres Windows,
   pas de coins arrondis DWM. Compilé par la construction en libshell32.so, libuser32.so et
   libdwmapi.so, à côté de Cysazo.exe. */
#include <stdint.h>
#include <string.h>

/* shell32 : SHGetFileInfo ne renseigne rien (hIcon reste nul). */
intptr_t SHGetFileInfo(const void *path, uint32_t attributes, void *info, uint32_t size, uint32_t flags)
{
    (void)path; (void)attributes; (void)flags;
    if (info) memset(info, 0, size);
    return 0;
}
intptr_t SHGetFileInfoW(const void *p, uint32_t a, void *i, uint32_t s, uint32_t f) { return SHGetFileInfo(p, a, i, s, f); }
intptr_t SHGetFileInfoA(const void *p, uint32_t a, void *i, uint32_t s, uint32_t f) { return SHGetFileInfo(p, a, i, s, f); }

/* user32 */
int DestroyIcon(intptr_t icon) { (void)icon; return 1; }
int ReleaseCapture(void) { return 1; }
intptr_t SendMessage(intptr_t hwnd, uint32_t msg, intptr_t wparam, intptr_t lparam)
{
    (void)hwnd; (void)msg; (void)wparam; (void)lparam;
    return 0;
}
intptr_t SendMessageW(intptr_t h, uint32_t m, intptr_t w, intptr_t l) { return SendMessage(h, m, w, l); }

/* dwmapi : DwmSetWindowAttribute répond E_NOTIMPL (pas de compositeur DWM). */
int32_t DwmSetWindowAttribute(intptr_t hwnd, uint32_t attribute, const void *value, uint32_t size)
{
    (void)hwnd; (void)attribute; (void)value; (void)size;
    return (int32_t)0x80004001;
}
