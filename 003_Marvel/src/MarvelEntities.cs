using System;

// Destructors of the Marvel entities.
internal partial class Module1
{
    internal unsafe static void ani(MarvelPersonEntity* p) => throw new NotImplementedException("Marvel native data (003_Marvel): entities, arrays, archives, identities, entitlements, containers");

    internal unsafe static void anj(MarvelTrustEntity* p) => throw new NotImplementedException("Marvel native data (003_Marvel): entities, arrays, archives, identities, entitlements, containers");

    internal unsafe static void ank(MarvelEstateEntity* p) => throw new NotImplementedException("Marvel native data (003_Marvel): entities, arrays, archives, identities, entitlements, containers");

    internal unsafe static void anl(MarvelPartnershipEntity* p) => throw new NotImplementedException("Marvel native data (003_Marvel): entities, arrays, archives, identities, entitlements, containers");

    internal unsafe static void atj(MarvelPracticeEntity* p) => throw new NotImplementedException("Marvel native data (003_Marvel): entities, arrays, archives, identities, entitlements, containers");
}
