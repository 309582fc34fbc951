/*
 * Declares opaque structs that carry only a byte size, so code reaches their fields by pointer at
 * fixed offsets; OBJET's 6432 bytes end where TEXTE's name begins, letting a TEXTE pass as an
 * OBJET.
 */
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HWND__ { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HBITMAP__ { }

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct BRANCH { }

[StructLayout(LayoutKind.Sequential, Size = 6432)]
internal struct OBJET { }

// The editor's window handle at 6932 takes 8 bytes on 64-bit.
[StructLayout(LayoutKind.Sequential, Size = 6940)]
internal struct TEXTE { }

[StructLayout(LayoutKind.Sequential, Size = 348)]
internal struct tagENUMLOGFONTEXW { }

[StructLayout(LayoutKind.Sequential, Size = 100)]
internal struct tagNEWTEXTMETRICEXW { }
