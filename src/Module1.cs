/*
 * Wraps native calls used by a text-editing object: Win32 window functions, TerRepaint from
 * ter32.dll, object assignment and branch lookup from ProgramNative, and strstr from the C
 * runtime. The TEXTE helpers read fields at fixed byte offsets, so TexteAssign, SetMargins and
 * HasFocus rely on one shared layout. SetMargins and HasFocus both use the editor window handle
 * stored at offset 6932. Two string helpers build on strstr to count matches or find the last one.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

internal unsafe partial class Module1
{
    // SWP_NOZORDER | SWP_NOREDRAW | SWP_SHOWWINDOW
    private const uint EditorWindowPosFlags = 0x4C;

    [DllImport("user32.dll", EntryPoint = "SetWindowPos", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int SetWindowPos(HWND__* hWnd, HWND__* hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

    [DllImport("user32.dll", EntryPoint = "GetFocus", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern HWND__* GetFocus();

    [DllImport("ter32.dll", EntryPoint = "TerRepaint", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int TerRepaint(HWND__* hWnd, int repaint);

    [DllImport("ProgramNative", EntryPoint = "AssignObjet", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern OBJET* AssignObjet(OBJET* target, OBJET* source);

    [DllImport("ProgramNative", EntryPoint = "GetBranchCount", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int GetBranchCount(OBJET* objet);

    [DllImport("ProgramNative", EntryPoint = "GetBranch", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern BRANCH* GetBranch(OBJET* objet, int index);

    [DllImport("ProgramNative", EntryPoint = "GetBranchId", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int GetBranchId(BRANCH* branch);

    [DllImport("msvcrt.dll", EntryPoint = "strstr", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern sbyte* strstr(sbyte* str, sbyte* strSearch);

    [DllImport("ProgramNative", EntryPoint = "LMwrite", CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int LMwrite(int fp, ushort* text);

    internal static OBJET* TexteAssign(TEXTE* t, OBJET* source)
    {
        // The base OBJET part is assigned first through the native routine; only the TEXTE fields
        // past it are copied by hand below.
        AssignObjet((OBJET*)t, source);

        byte* target = (byte*)t;
        byte* from = (byte*)source;

        ushort* targetName = (ushort*)(target + 6432);
        ushort* sourceName = (ushort*)(from + 6432);
        ushort character;
        // Copies the UTF-16 string up to and including its zero terminator.
        do
        {
            character = *sourceName++;
            *targetName++ = character;
        } while (character != 0);

        target[6632] = from[6632];
        target[6678] = from[6678];
        target[6677] = from[6677];
        target[6676] = from[6676];

        *(int*)(target + 6680) = *(int*)(from + 6680);
        // If none of the first three bytes of the copied int is at least 2, the whole int is reset
        // so those three bytes become 2 and the fourth becomes 0.
        if (target[6680] < 2 && target[6681] < 2 && target[6682] < 2)
        {
            *(int*)(target + 6680) = 0x00020202;
        }
        return (OBJET*)t;
    }

    internal static sbyte* strrstr(sbyte* str, sbyte* strSearch)
    {
        sbyte* last = null;
        sbyte* found = strstr(str, strSearch);
        // An empty search string leaves last as null, so the result is null even though strstr
        // matches at the start.
        while (found != null && *strSearch != 0)
        {
            last = found;
            // Resuming one byte past the match lets overlapping matches through, so "aaa" searched
            // for "aa" returns the match at index 1.
            found = strstr(found + 1, strSearch);
        }
        return last;
    }

    internal static void LMWriteTab(int fp, ushort* buffer, ushort* buffertab)
    {
        // The tab prefix is written before the text so it appears in front of it.
        LMwrite(fp, buffertab);
        LMwrite(fp, buffer);
    }

    internal static int CountStrStr(sbyte* str, sbyte* substr)
    {
        int count = 0;
        // The match length lets the search skip past each whole match.
        int length = 0;
        while (substr[length] != 0)
        {
            length++;
        }

        sbyte* found = strstr(str, substr);
        while (found != null && length != 0)
        {
            count++;
            // The search resumes past the whole match, so overlapping matches are not counted:
            // "aaaa" holds "aa" twice, not three times. An empty substring is found nowhere.
            found = strstr(found + length, substr);
        }
        return count;
    }

    internal static HBITMAP__* GetThumbnail(TEXTE* t, int paramw, int paramh)
    {
        // Both size arguments and t are ignored; the same shared handle is returned on every call.
        return LMTXT_hThumbnail;
    }

    internal static void SetMargins(TEXTE* t, int margin_left, int margin_top, int margin_right, int margin_bottom)
    {
        byte* texte = (byte*)t;
        HWND__* editor = *(HWND__**)(texte + 6932);
        int width = *(int*)(texte + 1936);
        int height = *(int*)(texte + 1940);

        // When the int at offset 8 is nonzero, the editor is inset by framesize on each side
        // before the margins apply. For width 800, framesize 2 and left and right margins of 10, x
        // is 12 and cx is 800 - 4 - 20 = 776.
        if (*(int*)(texte + 8) != 0)
        {
            int border = framesize * 2;
            SetWindowPos(editor, null, framesize + margin_left, framesize + margin_top,
                width - border - margin_left - margin_right,
                height - border - margin_top - margin_bottom, EditorWindowPosFlags);
        }
        else
        {
            SetWindowPos(editor, null, margin_left, margin_top,
                width - margin_left - margin_right,
                height - margin_top - margin_bottom, EditorWindowPosFlags);
        }
        // The position flags suppress redrawing, so the editor is repainted explicitly here.
        TerRepaint(editor, 1);
    }

    internal static int EnumFontFamProc(tagENUMLOGFONTEXW* lpelfe, tagNEWTEXTMETRICEXW* lpntme, uint FontType, int lParam)
    {
        // Offset 92 is where elfFullName follows the 92-byte LOGFONTW in ENUMLOGFONTEXW.
        ushort* fullName = (ushort*)((byte*)lpelfe + 92);
        ushort* target = (ushort*)lParam;
        ushort character;
        do
        {
            character = *fullName++;
            *target++ = character;
        } while (character != 0);
        // Returning zero ends EnumFontFamiliesEx after the first font, so the buffer ends up
        // holding only that font's full name.
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasFocus(TEXTE* t)
    {
        byte* texte = (byte*)t;
        // Focus counts only when the byte at 6684 is zero and the window with keyboard focus is
        // the stored editor handle.
        return texte[6684] == 0 && GetFocus() == *(HWND__**)(texte + 6932);
    }

    internal static int FindBranchIndex(TEXTE* t, int id)
    {
        OBJET* objet = (OBJET*)t;
        // The branch count is fetched again on each pass, and the first branch whose id matches
        // wins; with no branches or no match the result is -1.
        for (int index = 0; index < GetBranchCount(objet); index++)
        {
            if (GetBranchId(GetBranch(objet, index)) == id)
            {
                return index;
            }
        }
        return -1;
    }
}
