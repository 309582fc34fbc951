using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public unsafe class Module1Tests
{
    private static byte[] Ascii(string text) => Encoding.ASCII.GetBytes(text + "\0");

    // Writes text into native memory as a NUL-terminated UTF-16 string.
    internal static void Put(char* at, string text)
    {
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
        Assert.True(Module1.GetThumbnail(&second, 64, 48) == thumbnail);
        using (Image image = Image.FromHbitmap((IntPtr)thumbnail))
        {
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
        Assert.True((long)buffer > 0 && (long)buffer < int.MaxValue);
        tagENUMLOGFONTEXW font = new tagENUMLOGFONTEXW();
        char* fullName = (char*)((byte*)&font + 92);
        Put(fullName, "Serif Bold");
        Assert.Equal(0, Module1.EnumFontFamProc(&font, null, 4, (int)buffer));
        Assert.Equal("Serif Bold", new string((char*)buffer));
    }
}
