using System.Drawing;

internal unsafe partial class Module1
{
    // The width of a drawn frame, on each side of the box.
    internal static int framesize = 2;

    // The text object's thumbnail, loaded once from the embedded Thumbnail.bmp.
    internal static HBITMAP__* LMTXT_hThumbnail = (HBITMAP__*)new Bitmap(typeof(Module1), "Thumbnail.bmp").GetHbitmap();
}
