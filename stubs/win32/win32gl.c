/*
 * Stand-in for the two Win32 functions MeshView imports (see MeshView.cs, BuildFont):
 *   wglUseFontBitmaps (opengl32.dll) and SelectObject (gdi32.dll).
 * Built by win32.targets into libwin32gl.so; the program's App.config maps "opengl32" and "GDI32.DLL" to it.
 *
 * wglUseFontBitmaps builds the bitmap-font display lists with glXUseXFont on the current GLX context's display,
 * using an X core font (a bold Helvetica near Arial 10pt bold, else "fixed"). SelectObject hands back no previous
 * object: the HFONT of System.Drawing on Mono means nothing to X, and the font is picked here instead.
 *
 * The declarations below are written out (Xlib's XFontStruct is a fixed ABI), so that building needs only gcc and
 * the run-time libGL.so.1 and libX11.so.6 (no -dev packages).
 */
#include <stdio.h>

/* Xlib */
typedef struct _XDisplay Display;
typedef unsigned long XID;
typedef XID Font;
typedef unsigned long Atom;
typedef int Bool;
typedef struct {
    short lbearing, rbearing, width, ascent, descent;
    unsigned short attributes;
} XCharStruct;
typedef struct {
    Atom name;
    unsigned long card32;
} XFontProp;
typedef struct {
    void *ext_data;
    Font fid;
    unsigned direction;
    unsigned min_char_or_byte2;
    unsigned max_char_or_byte2;
    unsigned min_byte1;
    unsigned max_byte1;
    Bool all_chars_exist;
    unsigned default_char;
    int n_properties;
    XFontProp *properties;
    XCharStruct min_bounds;
    XCharStruct max_bounds;
    XCharStruct *per_char;
    int ascent;
    int descent;
} XFontStruct;
extern XFontStruct *XLoadQueryFont(Display *display, const char *name);
extern int XFreeFont(Display *display, XFontStruct *font);

/* GL and GLX */
typedef unsigned int GLenum;
typedef unsigned int GLuint;
typedef int GLint;
typedef int GLsizei;
typedef float GLfloat;
typedef unsigned char GLubyte;
#define GL_COMPILE 0x1300
#define GL_UNPACK_SWAP_BYTES 0x0CF0
#define GL_UNPACK_LSB_FIRST 0x0CF1
#define GL_UNPACK_ROW_LENGTH 0x0CF2
#define GL_UNPACK_SKIP_ROWS 0x0CF3
#define GL_UNPACK_SKIP_PIXELS 0x0CF4
#define GL_UNPACK_ALIGNMENT 0x0CF5
extern Display *glXGetCurrentDisplay(void);
extern void *glXGetCurrentContext(void);
extern void glXUseXFont(Font font, int first, int count, int listBase);
extern void glNewList(GLuint list, GLenum mode);
extern void glEndList(void);
extern void glBitmap(GLsizei width, GLsizei height, GLfloat xorig, GLfloat yorig, GLfloat xmove, GLfloat ymove,
                     const GLubyte *bitmap);
extern void glGetIntegerv(GLenum pname, GLint *params);
extern void glPixelStorei(GLenum pname, GLint param);

/* Win32 */
typedef void *HANDLE;
typedef unsigned int DWORD;  /* 32 bits, as the DllImport marshals it (UnmanagedType.U4) */
typedef int BOOL;            /* 32-bit Win32 BOOL, the default marshalling of a C# bool return */

#define EXPORT __attribute__((visibility("default")))

static const char *const font_names[] = {
    "-*-helvetica-bold-r-normal--14-*-*-*-*-*-iso8859-1",
    "-*-helvetica-bold-r-normal--*-100-*-*-*-*-iso8859-1",
    "-*-helvetica-medium-r-normal--14-*-*-*-*-*-iso8859-1",
    "-*-*-bold-r-normal--14-*-*-*-p-*-iso8859-1",
    "fixed",
};

/* The metrics of character c, or NULL when the font has no such character (as glXUseXFont looks them up). */
static const XCharStruct *char_struct(const XFontStruct *fs, unsigned c)
{
    unsigned byte1 = (c >> 8) & 0xff, byte2 = c & 0xff;
    if (byte1 < fs->min_byte1 || byte1 > fs->max_byte1
        || byte2 < fs->min_char_or_byte2 || byte2 > fs->max_char_or_byte2)
        return NULL;
    if (fs->per_char == NULL)
        return &fs->min_bounds;
    return fs->per_char + (byte1 - fs->min_byte1) * (fs->max_char_or_byte2 - fs->min_char_or_byte2 + 1)
        + (byte2 - fs->min_char_or_byte2);
}

static int is_blank(const XCharStruct *cs)
{
    return cs == NULL || cs->rbearing - cs->lbearing <= 0 || cs->ascent + cs->descent <= 0;
}

/*
 * A glyph without pixels (space, control codes) only moves the raster position. glXUseXFont compiles it as
 * glBitmap(0, 0, ...), which Mesa (22.x) rejects inside a display list with GL_OUT_OF_MEMORY, leaving the list
 * empty (no advance); so it is compiled here as an empty 1x1 bitmap instead.
 */
static void blank_list(GLuint list, const XCharStruct *cs)
{
    static const GLubyte zero[8] = { 0 };
    glNewList(list, GL_COMPILE);
    glBitmap(1, 1, 0.0f, 0.0f, cs != NULL ? (GLfloat)cs->width : 0.0f, 0.0f, zero);
    glEndList();
}

/*
 * BOOL wglUseFontBitmaps(HDC hdc, DWORD first, DWORD count, DWORD listBase)
 * Lists listBase .. listBase+count-1 get the glyphs of characters first .. first+count-1.
 * The DC is not used. It returns TRUE even when no font or context is there (a warning goes to standard error),
 * so that the program runs on with empty text lists rather than stopping on its first paint.
 */
EXPORT BOOL wglUseFontBitmaps(HANDLE hdc, DWORD first, DWORD count, DWORD listBase)
{
    static const GLenum store[] = { GL_UNPACK_SWAP_BYTES, GL_UNPACK_LSB_FIRST, GL_UNPACK_ROW_LENGTH,
                                    GL_UNPACK_SKIP_ROWS, GL_UNPACK_SKIP_PIXELS, GL_UNPACK_ALIGNMENT };
    static const GLint store_default[] = { 0, 0, 0, 0, 0, 1 };
    GLint saved[6];
    Display *display;
    XFontStruct *font = NULL;
    unsigned i, run;
    (void)hdc;

    display = glXGetCurrentDisplay();
    if (display == NULL || glXGetCurrentContext() == NULL) {
        fprintf(stderr, "wglUseFontBitmaps (stand-in): no current GLX context, font lists left empty\n");
        return 1;
    }
    for (i = 0; i < sizeof font_names / sizeof font_names[0] && font == NULL; i++)
        font = XLoadQueryFont(display, font_names[i]);
    if (font == NULL) {
        fprintf(stderr, "wglUseFontBitmaps (stand-in): no X font found, font lists left empty\n");
        return 1;
    }

    for (i = 0; i < 6; i++)
        glGetIntegerv(store[i], &saved[i]);
    for (i = 0; i < 6; i++)
        glPixelStorei(store[i], store_default[i]);

    /* Runs of glyphs with pixels go to glXUseXFont; blank glyphs are compiled by blank_list. */
    for (i = 0; i < count; i = run) {
        const XCharStruct *cs = char_struct(font, first + i);
        if (is_blank(cs)) {
            blank_list(listBase + i, cs);
            run = i + 1;
            continue;
        }
        for (run = i + 1; run < count && !is_blank(char_struct(font, first + run)); run++)
            ;
        glXUseXFont(font->fid, (int)(first + i), (int)(run - i), (int)(listBase + i));
    }

    for (i = 0; i < 6; i++)
        glPixelStorei(store[i], saved[i]);
    XFreeFont(display, font);
    return 1;
}

/* HGDIOBJ SelectObject(HDC hdc, HGDIOBJ obj): nothing is selected; there is no previous object. */
EXPORT HANDLE SelectObject(HANDLE hdc, HANDLE obj)
{
    (void)hdc;
    (void)obj;
    return NULL;
}
