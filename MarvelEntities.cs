/*
 * Releases the members of Marvel entity records in place, reading raw offsets into their 32-bit
 * layouts. Each entity destroyer works from its highest offset down to its lowest. Nested bank and
 * contact blocks go to DestroyBankDetails and DestroyEntityContacts. Those, and every run of plain
 * members, end in DestroyStrings or DestroyDates. The memory of the entity itself is not freed by
 * any of these methods, so the caller still owns it afterwards.
 */
using ATL;
using CtrlEx;

// Destructors of the Marvel entities and of the records they hold: each member in reverse order,
// at the offsets the copy functions use. A CArray member goes as ~CArray does, its elements and
// then its block (SetSize to 0).
internal partial class Module1
{
    internal unsafe static void DestroyPersonEntity(MarvelPersonEntity* p)
    {
        // The six arrays from 188 to 288 sit 20 bytes apart, the size of each CArray block. The
        // two date pairs take 24 bytes each, 308 to 332 and 336 to 360, which is where this last
        // array begins.
        SetSize((dy*)((nint)p + 360), 0, -1);
        DestroyDates((nint)p + 336, 2);
        DestroyDates((nint)p + 308, 2);
        SetSize((dx*)((nint)p + 288), 0, -1);
        SetSize((dw*)((nint)p + 268), 0, -1);
        SetSize((dv*)((nint)p + 248), 0, -1);
        SetSize((du*)((nint)p + 228), 0, -1);
        SetSize((ds*)((nint)p + 208), 0, -1);
        SetSize((dr*)((nint)p + 188), 0, -1);
        DestroyStrings((nint)p + 144, 11);
        DestroyDates((nint)p + 108, 3);
        DestroyStrings((nint)p + 104, 1);
        // The contacts block at 48 runs its 56 bytes up to 104, where the single string is
        // destroyed next.
        DestroyEntityContacts((EntityContacts*)((nint)p + 48));
        DestroyBankDetails((BankDetails*)((nint)p + 20));
        DestroyStrings((nint)p + 16, 1);
        DestroyStrings((nint)p + 4, 2);
    }

    internal unsafe static void DestroyTrustEntity(MarvelTrustEntity* p)
    {
        // The head repeats the person's: strings at 4 and 16, bank details at 20 and contacts at
        // 48. From 104 on the offsets differ, so a person offset must not be reused here.
        SetSize((dy*)((nint)p + 316), 0, -1);
        DestroyDates((nint)p + 292, 2);
        DestroyDates((nint)p + 264, 2);
        SetSize((dx*)((nint)p + 244), 0, -1);
        SetSize((dw*)((nint)p + 224), 0, -1);
        SetSize((eb*)((nint)p + 204), 0, -1);
        SetSize((ea*)((nint)p + 184), 0, -1);
        SetSize((dz*)((nint)p + 164), 0, -1);
        DestroyStrings((nint)p + 148, 4);
        DestroyDates((nint)p + 124, 2);
        DestroyStrings((nint)p + 120, 1);
        DestroyStrings((nint)p + 104, 3);
        DestroyEntityContacts((EntityContacts*)((nint)p + 48));
        DestroyBankDetails((BankDetails*)((nint)p + 20));
        DestroyStrings((nint)p + 16, 1);
        DestroyStrings((nint)p + 4, 2);
    }

    internal unsafe static void DestroyEstateEntity(MarvelEstateEntity* p)
    {
        // Same reverse order as the offset-based destroyers, but through named fields, so the
        // offsets come from the MarvelEstateEntity declaration.
        SetSize(&p->nv, 0, -1);
        DestroyDate(&p->nm);
        DestroyDate(&p->nk);
        DestroyDate(&p->nh);
        DestroyDate(&p->nf);
        SetSize(&p->oi, 0, -1);
        SetSize(&p->yc, 0, -1);
        SetSize(&p->xi, 0, -1);
        SetSize(&p->wr, 0, -1);
        // nb is the first of four adjacent CStrings. DestroyStrings steps 4 bytes from its
        // address, so the three after it need no names here.
        DestroyStrings((nint)(&p->nb), 4);
        DestroyDate(&p->mx);
        DestroyDate(&p->mu);
        DestroyString(&p->m_PAYE);
        DestroyString(&p->m_MF);
        DestroyEntityContacts(&p->m_BankAndContactDetails);
        DestroyBankDetails(&p->m_BankDetails);
        DestroyString(&p->m_EstateType_EN);
        DestroyString(&p->m_NamePrefix);
        DestroyString(&p->m_Name);
    }

    internal unsafe static void DestroyPartnershipEntity(MarvelPartnershipEntity* p)
    {
        DestroyStrings((nint)(&p->om), 6);
        DestroyDate(&p->ol);
        DestroyDate(&p->ok);
        SetSize(&p->oh, 0, -1);
        SetSize(&p->ob, 0, -1);
        SetSize(&p->nw, 0, -1);
        SetSize(&p->na, 0, -1);
        SetSize(&p->m8, 0, -1);
        DestroyEntityContacts(&p->m_Contacts);
        DestroyString(&p->m_Type_EN);
        DestroyString(&p->m_Type);
        DestroyString(&p->m_RefNo);
        DestroyString(&p->m_PartnershipAccRef);
        DestroyString(&p->m_Name);
    }

    internal unsafe static void DestroyPracticeEntity(MarvelPracticeEntity* p)
    {
        // Six 4-byte strings from 52 make up the 24 bytes of a PracticeContacts, which has no
        // destroyer of its own.
        DestroyStrings((nint)p + 52, 6); // PracticeContacts
        DestroyBankDetails(&p->m_BankDetails);
        DestroyString(&p->m_ReferenceCompany);
        DestroyString(&p->m_ReferenceProfile);
        DestroyString(&p->m_LogoFileSpec);
        DestroyString(&p->m_Name);
    }

    internal unsafe static void DestroySpouse(MarvelSpouse* p)
    {
        // The 216-byte MarvelSpouse traced: strings 4-12, dates 12-48, contacts 48-104, string
        // 104, dates 108-144, eleven strings 144-188, bank details 188-216. The int m_ID at 0
        // needs no release.
        DestroyBankDetails((BankDetails*)((nint)p + 188));
        DestroyStrings((nint)p + 144, 11);
        DestroyDates((nint)p + 108, 3);
        DestroyStrings((nint)p + 104, 1);
        DestroyEntityContacts((EntityContacts*)((nint)p + 48));
        DestroyDates((nint)p + 12, 3);
        DestroyStrings((nint)p + 4, 2);
    }

    internal unsafe static void DestroyPartnership(ClientsPartnerships* p)
    {
        // The 148 bytes traced: int 0-4, strings 4-20, contacts 20-76, dates 76-100, string 100,
        // dates 104-128, five strings 128-148.
        DestroyStrings((nint)p + 128, 5);
        DestroyDates((nint)p + 104, 2);
        DestroyStrings((nint)p + 100, 1);
        DestroyDates((nint)p + 76, 2);
        DestroyEntityContacts((EntityContacts*)((nint)p + 20));
        DestroyStrings((nint)p + 4, 4);
    }

    internal unsafe static void DestroySoleTrade(MarvelSoleTrade* p)
    {
        // The 52 bytes fill exactly: five strings 0-20, two dates 20-44, two strings 44-52.
        DestroyStrings((nint)p + 44, 2);
        DestroyDates((nint)p + 20, 2);
        DestroyStrings((nint)p, 5);
    }

    internal unsafe static void DestroySettlor(MarvelSettlorEntity* p)
    {
        // The 96 bytes traced: int 0, strings 4-24, contacts 24-80, string 80, one date 84-96.
        DestroyDates((nint)p + 84, 1);
        DestroyStrings((nint)p + 80, 1);
        DestroyEntityContacts((EntityContacts*)((nint)p + 24));
        DestroyStrings((nint)p + 4, 5);
    }

    internal unsafe static void DestroyTrustee(MarvelTrusteeEntity* p)
    {
        // Two dates at 104 take 24 bytes, ending exactly at the struct's size of 128.
        DestroyDates((nint)p + 104, 2);
        DestroyStrings((nint)p + 100, 1);
        DestroyEntityContacts((EntityContacts*)((nint)p + 40));
        DestroyStrings((nint)p + 4, 9);
    }

    internal unsafe static void DestroyEntitlement(MarvelEntitlement* p)
    {
        // The string at 12 goes before the date at 0, keeping the high-to-low order.
        DestroyString(&p->ir);
        DestroyDate(&p->iq);
    }

    /// <summary>
    /// Seven matches the 28-byte BankDetails at 4 bytes per CString.
    /// </summary>
    internal unsafe static void DestroyBankDetails(BankDetails* p) => DestroyStrings((nint)p, 7);

    /// <summary>
    /// Fourteen fills the 56 bytes of EntityContacts.
    /// </summary>
    internal unsafe static void DestroyEntityContacts(EntityContacts* p) => DestroyStrings((nint)p, 14);

    // count CStrings side by side, the last first
    private unsafe static void DestroyStrings(nint first, int count)
    {
        // A CString is one 4-byte pointer in this layout, so slot i is at first + 4i. For example,
        // DestroyStrings(p + 4, 2) destroys p + 8 and then p + 4; a count of 0 does nothing.
        for (int i = count - 1; i >= 0; i--)
        {
            DestroyString((ai*)(first + i * 4));
        }
    }

    // count CDates side by side, the last first
    private unsafe static void DestroyDates(nint first, int count)
    {
        for (int i = count - 1; i >= 0; i--)
        {
            // The stride is 12, the size of a CDate in these layouts; MarvelEntitlement places its
            // next field at 12 for the same reason.
            DestroyDate((CDate*)(first + i * 12));
        }
    }
}
