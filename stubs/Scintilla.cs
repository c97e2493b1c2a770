// Stand-in for the Scintilla editing engine's native types (ViewStyle, FontNames, LineMarker, XPM,
// Palette) as the 32-bit build lays them out, and the engine functions the module calls.
using System.Runtime.InteropServices;

namespace Scintilla
{
    // ViewStyle: FontNames at 0; 128 styles of 84 bytes from 516; 32 markers from 11268;
    // 8 indicator colours from 12040; other colour pairs up to 12336
    [StructLayout(LayoutKind.Explicit, Size = 12336)]
    internal struct ViewStyle
    {
        [FieldOffset(0)] internal FontNames fontNames;
    }

    // 128 saved name slots, then the count of names saved
    [StructLayout(LayoutKind.Explicit, Size = 516)]
    internal struct FontNames
    {
        [FieldOffset(512)] internal int max;
    }

    [StructLayout(LayoutKind.Explicit, Size = 24)]
    internal struct LineMarker
    {
        [FieldOffset(0)] internal int markType;
        [FieldOffset(4)] internal ColourPair fore;
        [FieldOffset(12)] internal ColourPair back;
        [FieldOffset(20)] internal int pxpm;
    }

    [StructLayout(LayoutKind.Explicit, Size = 28)]
    internal struct XPM
    {
        [FieldOffset(0)] internal int data;
    }

    [StructLayout(LayoutKind.Explicit, Size = 8)]
    internal struct ColourPair
    {
        [FieldOffset(0)] internal int desired;
        [FieldOffset(4)] internal int allocated;
    }

    internal struct Palette
    {
    }
}

internal partial class Module1
{
    // Palette::WantFind: the palette records each colour it is asked for
    internal static readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> PaletteRequests = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>();

    internal unsafe static void PaletteWantFind(Scintilla.Palette* pal, Scintilla.ColourPair* cp, bool want)
    {
        System.Collections.Generic.List<int> colours;
        if (!PaletteRequests.TryGetValue((int)(nint)pal, out colours))
        {
            PaletteRequests[(int)(nint)pal] = colours = new System.Collections.Generic.List<int>();
        }
        // Each request is appended, repeats included, whereas Scintilla's palette adds a wanted
        // colour only once.
        colours.Add(cp->desired);
        if (want)
        {
            cp->allocated = cp->desired;
        }
    }

    // LineMarker::RefreshColourPalette
    internal unsafe static void RefreshLineMarkerColourPalette(Scintilla.LineMarker* marker, Scintilla.Palette* pal, bool want)
    {
        PaletteWantFind(pal, &marker->fore, want);
        PaletteWantFind(pal, &marker->back, want);
    }

    // XPM::~XPM
    internal unsafe static void DestroyXPM(Scintilla.XPM* xpm)
    {
        DeleteArray((void*)(nint)xpm->data);
        xpm->data = 0;
    }

    // FontNames::Save: keeps one copy of each name and returns its address
    internal unsafe static int SaveFontName(Scintilla.FontNames* names, sbyte* name)
    {
        if (name == null)
        {
            return 0;
        }
        int* slots = (int*)names;
        string text = new string(name);
        for (int i = 0; i < names->max; i++)
        {
            if (new string((sbyte*)(nint)slots[i]) == text)
            {
                return slots[i];
            }
        }
        int length = text.Length;
        sbyte* copy = (sbyte*)NewArray((uint)length + 1);
        for (int i = 0; i <= length; i++)
        {
            copy[i] = name[i];
        }
        slots[names->max++] = (int)(nint)copy;
        return (int)(nint)copy;
    }
}
