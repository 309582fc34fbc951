/*
 * Builds a text object in raw memory, copies it with TexteAssign, places the copy's editor with
 * SetMargins, looks up a branch and writes the copied name after a tab to a temporary file,
 * printing each result.
 */
using System;
using System.IO;
using System.Text;

internal static unsafe class Example
{
    private static void Main()
    {
        // A framed 300 x 120 text object named "Greeting" with the branches 10 and 20.
        TEXTE source = new TEXTE(), copy = new TEXTE();
        // Fields are written at the byte offsets the tests use: 8 frame, 12 branch count, 16
        // onward branch ids, 1936 and 1940 width and height.
        byte* s = (byte*)&source;
        *(int*)(s + 8) = 1;
        *(int*)(s + 12) = 2;
        *(int*)(s + 16) = 10;
        *(int*)(s + 20) = 20;
        *(int*)(s + 1936) = 300;
        *(int*)(s + 1940) = 120;
        fixed (char* name = "Greeting")
        {
            // 18 bytes are the eight UTF-16 chars plus the NUL that ends a pinned string.
            Buffer.MemoryCopy(name, s + 6432, 200, 18);
        }

        Module1.TexteAssign(&copy, (OBJET*)&source);
        byte* c = (byte*)&copy;
        Console.WriteLine("Copied name: " + new string((char*)(c + 6432)));

        // The copy's editor is a window record of the stand-in: x, y, cx, cy, flags, repaints.
        int* editor = stackalloc int[6];
        *(int**)(c + 6932) = editor;
        Module1.SetMargins(&copy, 4, 4, 4, 4);
        Console.WriteLine($"Editor at ({editor[0]}, {editor[1]}), {editor[2]} x {editor[3]}");

        Console.WriteLine("Branch 20 at index " + Module1.FindBranchIndex(&copy, 20));

        string path = Path.Combine(Path.GetTempPath(), "example.txt");
        using (FileStream file = File.Create(path))
        fixed (char* tab = "\t")
        {
            Module1.LMWriteTab((int)file.SafeFileHandle.DangerousGetHandle(), (ushort*)(c + 6432), (ushort*)tab);
        }
        // Tabs are printed as \t so the leading one shows.
        Console.WriteLine("File line: " + File.ReadAllText(path, Encoding.Unicode).Replace("\t", "\\t"));
    }
}
