/*
 * Exercises Module1 on raw memory: the C-string search helpers on NUL-terminated ASCII, the shared
 * thumbnail, the font enumeration callback, and TEXTE objects filled at fixed byte offsets before
 * the copy, branch lookup, margin, focus and tab-writing routines run. Most facts build their own
 * structs on the stack, so state carries over only through Module1's statics and the focus set in
 * the native library.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public unsafe class Module1Tests
{
    /// <summary>
    /// Appends a NUL so the pinned bytes read as a C string; non-ASCII characters become '?'.
    /// </summary>
    private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text + "\0");

    // Writes text into native memory as a NUL-terminated UTF-16 string.
    private static void Put(char* at, string text)
    {
        // The caller must leave room for text.Length + 1 chars.
        for (int i = 0; i < text.Length; i++) at[i] = text[i];
        at[text.Length] = '\0';
    }

    [Fact]
    public void StrrstrFindsTheLastMatchAndNothingForAnEmptySearch()
    {
        fixed (byte* str = Ascii("abcabcab"))
        fixed (byte* ab = Ascii("ab"))
        fixed (byte* empty = Ascii(""))
        {
            // In "abcabcab" the search "ab" occurs at 0, 3 and 6; the pointer difference 6 shows
            // the last one is returned.
            Assert.Equal(6, Module1.strrstr((sbyte*)str, (sbyte*)ab) - (sbyte*)str);
            Assert.True(Module1.strrstr((sbyte*)str, (sbyte*)empty) == null);
        }
    }

    [Fact]
    public void CountStrStrCountsWithoutOverlapAndNothingForAnEmptySearch()
    {
        fixed (byte* str = Ascii("aaaaa"))
        fixed (byte* aa = Ascii("aa"))
        fixed (byte* empty = Ascii(""))
        {
            // Matches at 0 and 2; the search resumes after each match, so the lone 'a' at 4 makes
            // no third.
            Assert.Equal(2, Module1.CountStrStr((sbyte*)str, (sbyte*)aa));
            Assert.Equal(0, Module1.CountStrStr((sbyte*)str, (sbyte*)empty));
        }
    }

    [Fact]
    public void GetThumbnailGivesTheEmbeddedBitmapForAnyTextObject()
    {
        TEXTE first = new TEXTE(), second = new TEXTE();
        HBITMAP__* thumbnail = Module1.GetThumbnail(&first, 32, 32);
        Assert.True(thumbnail != null);
        // Neither a different object nor another requested size changes the handle.
        Assert.True(Module1.GetThumbnail(&second, 64, 48) == thumbnail);
        using (Image image = Image.FromHbitmap((IntPtr)thumbnail))
        {
            // 16 x 16 is the embedded bitmap's own size, whatever size was asked for.
            Assert.Equal(new Size(16, 16), image.Size);
        }
    }

    [DllImport("libc")]
    private static extern IntPtr mmap(IntPtr address, UIntPtr length, int protection, int flags, int fd, IntPtr offset);

    [Fact]
    public void EnumFontFamProcCopiesTheFullNameAndStops()
    {
        // The buffer's address goes in an int, so it is mapped below 2 GiB: read and write, private, anonymous.
        ushort* buffer = (ushort*)mmap((IntPtr)0x10000000, (UIntPtr)4096, 3, 0x22, -1, IntPtr.Zero);
        // A failed map (-1) or an address too large for the int argument fails here.
        Assert.True((long)buffer > 0 && (long)buffer < int.MaxValue);
        tagENUMLOGFONTEXW font = new tagENUMLOGFONTEXW();
        // elfFullName follows the 92-byte LOGFONTW at the start of ENUMLOGFONTEXW.
        char* fullName = (char*)((byte*)&font + 92);
        Put(fullName, "Serif Bold");
        // The buffer's address goes in as the last argument; the return of 0 ends the enumeration
        // after this first font.
        Assert.Equal(0, Module1.EnumFontFamProc(&font, null, 4, (int)buffer));
        Assert.Equal("Serif Bold", new string((char*)buffer));
    }

    [Fact]
    public void TexteAssignCopiesTheObjectAndSetsTheStyleOnlyWhenNoneIsSet()
    {
        TEXTE source = new TEXTE(), target = new TEXTE();
        byte* from = (byte*)&source;
        *(int*)(from + 8) = 1;
        *(int*)(from + 12) = 1;
        *(int*)(from + 16) = 42;
        *(int*)(from + 1936) = 200;
        *(int*)(from + 1940) = 100;
        Put((char*)(from + 6432), "Title");
        // These bytes, unlike the int at 6680, are expected back exactly as written.
        from[6632] = 3;
        from[6676] = 4;
        from[6677] = 5;
        from[6678] = 6;
        *(int*)(from + 6680) = 0x01000101;

        // TexteAssign returns its target, cast to OBJET*.
        Assert.True(Module1.TexteAssign(&target, (OBJET*)&source) == (OBJET*)&target);
        byte* copy = (byte*)&target;
        Assert.Equal(new[] { 1, 1, 42, 200, 100 }, new[] { *(int*)(copy + 8), *(int*)(copy + 12), *(int*)(copy + 16), *(int*)(copy + 1936), *(int*)(copy + 1940) });
        Assert.Equal("Title", new string((char*)(copy + 6432)));
        Assert.Equal(new byte[] { 3, 4, 5, 6 }, new[] { copy[6632], copy[6676], copy[6677], copy[6678] });
        // With 0x01000101 at 6680 the copy holds 0x00020202 instead; with 0x00020100 below it is
        // copied unchanged.
        Assert.Equal(0x00020202, *(int*)(copy + 6680));

        *(int*)(from + 6680) = 0x00020100;
        Module1.TexteAssign(&target, (OBJET*)&source);
        Assert.Equal(0x00020100, *(int*)(copy + 6680));
    }

    [Fact]
    public void FindBranchIndexGivesTheIndexOfTheIdOrMinusOne()
    {
        TEXTE texte = new TEXTE();
        // Read as ints: index 3 (byte 12) is the count and 4 onward the ids, so ids 7, 9, 11 sit
        // at positions 0, 1, 2.
        int* objet = (int*)&texte;
        objet[3] = 3;
        objet[4] = 7;
        objet[5] = 9;
        objet[6] = 11;
        Assert.Equal(1, Module1.FindBranchIndex(&texte, 9));
        Assert.Equal(-1, Module1.FindBranchIndex(&texte, 5));
    }

    [Fact]
    public void LMWriteTabWritesTheTabThenTheLineAfterWhatCameBefore()
    {
        string path = Path.GetTempFileName();
        using (FileStream file = File.Create(path))
        fixed (char* first = "first\n", second = "second", tab = "\t", tabs = "\t\t")
        {
            // The stream's raw handle value is passed as the int descriptor.
            int fd = (int)file.SafeFileHandle.DangerousGetHandle();
            Module1.LMWriteTab(fd, (ushort*)first, (ushort*)tab);
            Module1.LMWriteTab(fd, (ushort*)second, (ushort*)tabs);
        }
        // Each call writes its tab string and then the line, with nothing added between calls, so
        // the second call's text follows the first's newline.
        Assert.Equal("\tfirst\n\t\tsecond", File.ReadAllText(path, Encoding.Unicode));
        File.Delete(path);
    }

    // A window record of the stand-in: x, y, cx, cy, flags, repaints.
    private static int[] PlaceEditor(int frame)
    {
        int[] window = new int[6];
        TEXTE texte = new TEXTE();
        byte* t = (byte*)&texte;
        *(int*)(t + 8) = frame;
        *(int*)(t + 1936) = 200;
        *(int*)(t + 1940) = 100;
        fixed (int* editor = window)
        {
            *(int**)(t + 6932) = editor;
            // Margins run left, top, right, bottom: x and cx follow from 5 and 7, y and cy from 6
            // and 8.
            Module1.SetMargins(&texte, 5, 6, 7, 8);
        }
        return window;
    }

    [Fact]
    public void SetMarginsInsetsTheEditorByTheFrameAndTheMarginsAndRepaintsIt()
    {
        // Frame 1 adds framesize 2 on each side: x 7 = 5 + 2, cx 184 = 200 − 5 − 7 − 4, cy 82 =
        // 100 − 6 − 8 − 4; frame 0 uses the margins alone: 188 = 200 − 12, 86 = 100 − 14.
        Assert.Equal(new[] { 7, 8, 184, 82, 0x4C, 1 }, PlaceEditor(1));
        Assert.Equal(new[] { 5, 6, 188, 86, 0x4C, 1 }, PlaceEditor(0));
    }

    [DllImport("libwindows.so")]
    private static extern void* SetFocus(void* window);

    [Fact]
    public void HasFocusOnlyWhenTheEditorHoldsTheFocusAndTheByteIsClear()
    {
        TEXTE texte = new TEXTE();
        byte* t = (byte*)&texte;
        int* editor = stackalloc int[6];
        *(int**)(t + 6932) = editor;
        Assert.False(Module1.HasFocus(&texte));
        // SetFocus gets the same address that is stored at 6932.
        SetFocus(editor);
        Assert.True(Module1.HasFocus(&texte));
        // A nonzero byte at 6684 makes HasFocus false even while the editor holds the focus.
        t[6684] = 1;
        Assert.False(Module1.HasFocus(&texte));
    }
}
