using System;

// The integration manager's own functions: its module flag, product name, launch, buttons, panel,
// message maps and default practice correspondents.
internal partial class Module1
{
    // Set when the integration is switched off for this module.
    internal static int xd;

    private static int productName;

    internal unsafe static sbyte* GetProductName()
    {
        if (productName == 0)
        {
            const string name = "Taxability Pro";
            sbyte* text = (sbyte*)@new((uint)name.Length + 1);
            for (int i = 0; i < name.Length; i++)
            {
                text[i] = (sbyte)name[i];
            }
            productName = (int)(nint)text;
        }
        return (sbyte*)(nint)productName;
    }

    internal unsafe static AFX_MSGMAP* asg() => throw new NotImplementedException("Marvel integration manager, its windows and storing to the host database (003_Marvel)");

    internal unsafe static AFX_MSGMAP* asl() => throw new NotImplementedException("Marvel integration manager, its windows and storing to the host database (003_Marvel)");

    internal unsafe static AFX_MSGMAP* aza() => throw new NotImplementedException("Marvel integration manager, its windows and storing to the host database (003_Marvel)");

    internal unsafe static AFX_MSGMAP* amb() => throw new NotImplementedException("Marvel integration manager, its windows and storing to the host database (003_Marvel)");

    internal unsafe static AFX_MSGMAP* aqy() => throw new NotImplementedException("Marvel integration manager, its windows and storing to the host database (003_Marvel)");

    internal unsafe static AFX_MSGMAP* bii() => throw new NotImplementedException("Marvel integration manager, its windows and storing to the host database (003_Marvel)");

    internal unsafe static void asr(CIntegrationBalloonButton* p) => throw new NotImplementedException("Marvel integration manager, its windows and storing to the host database (003_Marvel)");

    internal unsafe static void ast(CIntegrationBalloonButton* p, int bActive) => throw new NotImplementedException("Marvel integration manager, its windows and storing to the host database (003_Marvel)");

    internal unsafe static void ast(uint p, int bActive) => throw new NotImplementedException("Marvel integration manager, its windows and storing to the host database (003_Marvel)");

    internal unsafe static int ats(CIntegrationManager* p, MarvelClientType clientType, int clientId, HWND__* hWndParent, sbyte* pcszInitialControl) => throw new NotImplementedException("Marvel integration manager, its windows and storing to the host database (003_Marvel)");

    internal unsafe static void auw(CIntegrationManager* p) => throw new NotImplementedException("Marvel integration manager, its windows and storing to the host database (003_Marvel)");

    internal unsafe static void CreateDefaultPracticeCorrespondants(TPro.CPracticeAddress* pa) => throw new NotImplementedException("Marvel integration manager, its windows and storing to the host database (003_Marvel)");
}
