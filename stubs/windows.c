/* Stand-in, not the real thing: the Windows window calls (user32.dll) and the TE edit control
   (ter32.dll), which can't be had here. A window handle points at a record that its caller owns,
   and each call keeps in it what it would do to the window. */
struct HWND__ { int x, y, cx, cy; unsigned flags; int repaints; };

static struct HWND__ *focus;

int SetWindowPos(struct HWND__ *w, struct HWND__ *insertAfter, int x, int y, int cx, int cy, unsigned flags)
{
    w->x = x;
    w->y = y;
    w->cx = cx;
    w->cy = cy;
    w->flags = flags;
    return 1;
}

struct HWND__ *GetFocus(void)
{
    return focus;
}

struct HWND__ *SetFocus(struct HWND__ *w)
{
    struct HWND__ *previous = focus;
    focus = w;
    return previous;
}

int TerRepaint(struct HWND__ *w, int repaint)
{
    if (repaint)
        w->repaints++;
    return 1;
}
