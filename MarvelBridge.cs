/*
 * Deep-copies practice, estate, partnership, trustee and settlor records between raw structures
 * and database rows, and runs the practice-import and synchronisation prompts. The Assign and Copy
 * routines copy a record field by field. Every nested array they touch is resized to the source
 * count first, then filled element by element through a per-element copier, and AddElement reuses
 * those copiers to append. The Store routines push a raw record's fields into a database row and
 * then call DataListUpdate to commit them. The remaining helpers support the containers: growth
 * and allocation of pointer arrays, tree head nodes and teardown, and chunked archive
 * serialisation of fixed-size element arrays.
 */
using System;

using Garrirel.Integration.Client;
using Garrirel.Integration.Common;
using Garrirel.Integration.Common.Metadata;
using Garrirel.Integration.Common.Messages;
using Garrirel.Integration.Common.Xps.PracticeDataSet;
using Garrirel.Integration.Common.Xps.DataSetFramework;
using Garrirel.Integration.Common.Xps.DomainModel.Activity;
using Garrirel.Integration.Common.Xps.DomainModel.Implementation;
using Garrirel.Integration.Core;
using Garrirel.Integration.Framework;
using Garrirel.Integration.Framework.Interfaces;


partial class Module1
{
    /// <summary>
    /// Deep-copies rhs into p and returns p. Scalars are assigned directly, strings and dates go
    /// through their assign helpers, and each nested array is resized to the source count before
    /// its elements are copied one by one.
    /// </summary>
    internal unsafe static MarvelEstateEntity* AssignEstateEntity(
          MarvelEstateEntity* p
        , MarvelEstateEntity* rhs
    )
    {
        // Comparing field addresses is the same as comparing the two record pointers, so assigning
        // a record to itself does nothing instead of resizing and copying arrays onto themselves.
        if (&rhs->m_ID != &p->m_ID)
        {
            p->m_ID = rhs->m_ID;
            AssignString(&p->m_Name, &rhs->m_Name);
            AssignString(&p->m_NamePrefix, &rhs->m_NamePrefix);
            p->m_EstateType = rhs->m_EstateType;
            AssignString(&p->m_EstateType_EN, &rhs->m_EstateType_EN);
            CopyBankDetails(&p->m_BankDetails, &rhs->m_BankDetails);
            CopyEntityContacts(&p->m_BankAndContactDetails, &rhs->m_BankAndContactDetails);
            AssignString(&p->m_MF, &rhs->m_MF);
            AssignString(&p->m_PAYE, &rhs->m_PAYE);
            p->m_ContrSchedule = rhs->m_ContrSchedule;
            AssignDate(&p->mu, &rhs->mu);
            AssignDate(&p->mx, &rhs->mx);
            AssignString(&p->nb, &rhs->nb);
            AssignString(&p->nc, &rhs->nc);
            AssignString(&p->nd, &rhs->nd);
            AssignString(&p->ne, &rhs->ne);
            AssignDate(&p->nf, &rhs->nf);
            AssignDate(&p->nh, &rhs->nh);
            p->nj = rhs->nj;
            AssignDate(&p->nk, &rhs->nk);
            AssignDate(&p->nm, &rhs->nm);
            {
                dy* entitlements = &p->nv;
                // The destination is resized to exactly the source count, which drops any surplus
                // old elements. The bound check inside the loop throws if the resize left fewer
                // slots than the source has.
                SetSize(entitlements, rhs->nv.nx, -1);
                for (int i = 0; i < rhs->nv.nx; ++i)
                {
                    if (i >= entitlements->nx)
                    {
                        AfxThrowInvalidArgException();
                    }
                    // Entitlements are copied member by member here rather than through a helper.
                    // The es value copied below is the one GetIndex returns for a raw entitlement,
                    // so it must travel with the element.
                    MarvelEntitlement* source = rhs->nv.ny + i;
                    MarvelEntitlement* target = entitlements->ny + i;
                    AssignDate(&target->iq, &source->iq);
                    AssignString(&target->ir, &source->ir);
                    target->es = source->es;
                }
            }
            {
                // The same resize-then-copy pattern repeats for each nested array below, each
                // delegating one element to its matching copier.
                ea* trustees = &p->wr;
                SetSize(trustees, rhs->wr.xi, -1);
                for (int i = 0; i < rhs->wr.xi; ++i)
                {
                    if (i >= trustees->xi)
                    {
                        AfxThrowInvalidArgException();
                    }
                    CopyTrustee(trustees->xj + i, rhs->wr.xj + i);
                }
            }
            {
                eb* persons = &p->xi;
                SetSize(persons, rhs->xi.yb, -1);
                for (int i = 0; i < rhs->xi.yb; ++i)
                {
                    if (i >= persons->yb)
                    {
                        AfxThrowInvalidArgException();
                    }
                    CopyPersonEntity(persons->yc + i, rhs->xi.yc + i);
                }
            }
            {
                dw* partnerships = &p->yc;
                SetSize(partnerships, rhs->yc.xf, -1);
                for (int i = 0; i < rhs->yc.xf; ++i)
                {
                    if (i >= partnerships->xf)
                    {
                        AfxThrowInvalidArgException();
                    }
                    CopyPartnership(partnerships->xg + i, rhs->yc.xg + i);
                }
            }
            {
                dx* soleTrades = &p->oi;
                SetSize(soleTrades, rhs->oi.ok, -1);
                for (int i = 0; i < rhs->oi.ok; ++i)
                {
                    if (i >= soleTrades->ok)
                    {
                        AfxThrowInvalidArgException();
                    }
                    CopySoleTrade(soleTrades->ol + i, rhs->oi.ol + i);
                }
            }
        }
        return p;
    }


    /// <summary>
    /// Deep-copies one partnership record using the same self-check and resize-then-copy pattern as
    /// AssignEstateEntity. The estates array is copied with AssignEstateEntity, so copying a
    /// partnership also copies every nested array of each estate it holds.
    /// </summary>
    internal unsafe static MarvelPartnershipEntity* AssignPartnershipEntity(
          MarvelPartnershipEntity* p
        , MarvelPartnershipEntity* rhs
    )
    {
        if (&rhs->m_ID != &p->m_ID)
        {
            p->m_ID = rhs->m_ID;
            AssignString(&p->m_Name, &rhs->m_Name);
            AssignString(&p->m_PartnershipAccRef, &rhs->m_PartnershipAccRef);
            p->m_NoEntitlements = rhs->m_NoEntitlements;
            AssignString(&p->m_RefNo, &rhs->m_RefNo);
            AssignString(&p->m_Type, &rhs->m_Type);
            AssignString(&p->m_Type_EN, &rhs->m_Type_EN);
            AssignString(&p->oo, &rhs->oo);
            CopyEntityContacts(&p->m_Contacts, &rhs->m_Contacts);
            {
                eb* persons = &p->m8;
                SetSize(persons, rhs->m8.yb, -1);
                for (int i = 0; i < rhs->m8.yb; ++i)
                {
                    if (i >= persons->yb)
                    {
                        AfxThrowInvalidArgException();
                    }
                    CopyPersonEntity(persons->yc + i, rhs->m8.yc + i);
                }
            }
            {
                du* trusts = &p->na;
                SetSize(trusts, rhs->na.np, -1);
                for (int i = 0; i < rhs->na.np; ++i)
                {
                    if (i >= trusts->np)
                    {
                        AfxThrowInvalidArgException();
                    }
                    CopyTrustEntity(trusts->nq + i, rhs->na.nq + i);
                }
            }
            {
                dv* estates = &p->nw;
                SetSize(estates, rhs->nw.nf, -1);
                for (int i = 0; i < rhs->nw.nf; ++i)
                {
                    if (i >= estates->nf)
                    {
                        AfxThrowInvalidArgException();
                    }
                    AssignEstateEntity(estates->ng + i, rhs->nw.ng + i);
                }
            }
            {
                // Both this array and the next have the same element type and are copied with
                // CopyPartnership.
                dw* partnerships = &p->ob;
                SetSize(partnerships, rhs->ob.xf, -1);
                for (int i = 0; i < rhs->ob.xf; ++i)
                {
                    if (i >= partnerships->xf)
                    {
                        AfxThrowInvalidArgException();
                    }
                    CopyPartnership(partnerships->xg + i, rhs->ob.xg + i);
                }
            }
            {
                dw* partners = &p->oh;
                SetSize(partners, rhs->oh.xf, -1);
                for (int i = 0; i < rhs->oh.xf; ++i)
                {
                    if (i >= partners->xf)
                    {
                        AfxThrowInvalidArgException();
                    }
                    CopyPartnership(partners->xg + i, rhs->oh.xg + i);
                }
            }
            AssignDate(&p->ok, &rhs->ok);
            AssignDate(&p->ol, &rhs->ol);
            AssignString(&p->om, &rhs->om);
            AssignString(&p->on_, &rhs->on_);
            AssignString(&p->oo, &rhs->oo);
            AssignString(&p->op, &rhs->op);
            AssignString(&p->oq, &rhs->oq);
            AssignString(&p->or, &rhs->or);
        }
        return p;
    }
    /// <summary>
    /// Writes a partnership from its client record into a database row, commits it, and then calls
    /// bbb on the committed row.
    /// </summary>
    internal unsafe static void StorePartnership(
          TPro.CPartnership* part
        , ClientsPartnerships* clientPart
    )
    {
        // Only a row that has not been stored yet gets its link set. A row that already exists
        // keeps the link it was first saved with.
        if (DataListIsNew((DSERV.CDataList*)part) != false)
        {
            PartnershipSetLink(part, &clientPart->m_Link);
        }
        bcv(part, clientPart);
        PartnershipSetCorpRef(part, &clientPart->m_CorpRef);
        PartnershipSetClientRef(part, &clientPart->m_ClientRef);
        // The commit comes after every setter, so all the values above are stored together before
        // bbb runs.
        DataListUpdate((DSERV.CDataList*)part);
        bbb(part);
    }
    /// <summary>
    /// Returns the index stored on a database entitlement. The raw overload below returns the es
    /// field instead, and SetIndex writes the database form.
    /// </summary>
    internal unsafe static int GetIndex(
          CIntegrationEntitlementUpdater* p
        , TPro.CIntegrationEntitlement* pIE
    )
    {
        return IntegrationEntitlementGetIndex(pIE);
    }
    internal unsafe static int GetIndex(
          CIntegrationEntitlementUpdater* p
        , MarvelEntitlement* pRaw
    )
    {
        return pRaw->es;
    }
    internal unsafe static void SetIndex(
          CIntegrationEntitlementUpdater* p
        , TPro.CIntegrationEntitlement* pIE
        , int nIndex
    )
    {
        IntegrationEntitlementSetIndex(pIE, nIndex);
    }
    /// <summary>
    /// Pushes every trustee field into the database row and then commits it with DataListUpdate.
    /// The setters run before the commit so that one update stores them all.
    /// </summary>
    internal unsafe static void StoreTrustee(
          TPro.CTrustee* dbTrustee
        , MarvelTrusteeEntity* trustee
    )
    {
        cds(dbTrustee, &trustee->mm);
        cdr(dbTrustee, &trustee->mn);
        cdq(dbTrustee, &trustee->mo);
        cdp(dbTrustee, &trustee->mp);
        cdo(dbTrustee, &trustee->mu);
        cdn(dbTrustee, &trustee->mv);
        cdm(dbTrustee, &trustee->nh);
        cdl(dbTrustee, &trustee->ni);
        cdk(dbTrustee, &trustee->ng);
        cdj(dbTrustee, &trustee->mq);
        cdi(dbTrustee, &trustee->mr);
        cdh(dbTrustee, &trustee->ms);
        cdg(dbTrustee, &trustee->mt);
        cdf(dbTrustee, &trustee->mw);
        cde(dbTrustee, &trustee->mx);
        cdd(dbTrustee, &trustee->mz);
        cdc(dbTrustee, &trustee->na);
        cdb(dbTrustee, &trustee->nb);
        cda(dbTrustee, &trustee->nc);
        bur(dbTrustee, &trustee->ml);
        buq(dbTrustee, 0);
        // Only these two values are conditional. An empty source string is skipped rather than
        // written, while every setter above runs regardless of its value.
        if (!AnsiStringIsEmpty((ATL.CSimpleString*)&trustee->my))
        {
            ccz(dbTrustee, &trustee->my);
        }
        if (!AnsiStringIsEmpty((ATL.CSimpleString*)&trustee->nd))
        {
            ccy(dbTrustee, &trustee->nd);
        }
        DataListUpdate((DSERV.CDataList*)dbTrustee);
    }


    /// <summary>
    /// Pushes the settlor's fields into the database row and commits it with DataListUpdate once
    /// all the setters have run.
    /// </summary>
    internal unsafe static void StoreSettlor(
          TPro.CSettlor* dbSettlor
        , MarvelSettlorEntity* settlor
    )
    {
        ccx(dbSettlor, &settlor->mm);
        ccw(dbSettlor, &settlor->mn);
        ccv(dbSettlor, &settlor->mo);
        ccu(dbSettlor, &settlor->mp);
        cct(dbSettlor, &settlor->mq);
        ccs(dbSettlor, &settlor->mr);
        ccr(dbSettlor, &settlor->nb);
        ccq(dbSettlor, &settlor->na);
        buv(dbSettlor, &settlor->ml);
        buu(dbSettlor, 0);
        DataListUpdate((DSERV.CDataList*)dbSettlor);
    }
    /// <summary>
    /// Despite its name, this writes the practice's logo and reference fields into the address row.
    /// It commits the row first and only then creates the default correspondents for it, so they
    /// are built from stored values.
    /// </summary>
    internal unsafe static void LoadPracticeData(
          MarvelPracticeEntity* Practice
        , TPro.CPracticeAddress* pa
    )
    {
        cby(pa, 1);
        PracticeAddressSetLogoFileSpec(pa, &Practice->m_LogoFileSpec);
        PracticeAddressSetCloudReferenceProfile(pa, &Practice->m_CloudReferenceProfile);
        PracticeAddressSetCloudReferenceGroup(pa, &Practice->m_CloudReferenceGroup);
        PracticeAddressSetCloudReferenceMember(pa, &Practice->m_CloudReferenceMember);
        PracticeAddressSetCloudReferenceVAT(pa, &Practice->m_CloudReferenceVAT);
        PracticeAddressSetCloudReferencePAYE(pa, &Practice->m_CloudReferencePAYE);
        PracticeAddressSetCloudReferenceEMP(pa, &Practice->m_CloudReferenceEMP);
        PracticeAddressSetReferenceProfile(pa, &Practice->m_ReferenceProfile);
        PracticeAddressSetReferenceCompany(pa, &Practice->m_ReferenceCompany);
        DataListUpdate((DSERV.CDataList*)pa);
        CreateDefaultPracticeCorrespondants(pa);
    }
    /// <summary>
    /// Teardown is delegated entirely to TidyEntitlementPointers.
    /// </summary>
    internal unsafe static void DestroyVector(std.gb* p)
    {
        TidyEntitlementPointers(p);
        return;
    }
    /// <summary>
    /// Points the iterator at _Pnode and returns the iterator for chaining.
    /// </summary>
    internal unsafe static std.gl* InitTreeIterator(
          std.gl* p
        , std.gj* _Pnode
        , std.gk* _Plist
    )
    {
        p->_Ptr = _Pnode;
        return p;
    }
    /// <summary>
    /// The elements are raw MarvelEntitlement pointers, which need no per-element destruction.
    /// </summary>
    internal unsafe static void DestroyRange(
          std.gb* p
        , MarvelEntitlement** _First
        , MarvelEntitlement** _Last
    )
    {
    }
    /// <summary>
    /// In MFC's CArchive, bit 0 of m_nMode is set when loading. When storing, the count is written
    /// first. When loading, the count is read and the array resized before the elements are read
    /// into the new buffer, so both directions see the same count-then-elements layout.
    /// </summary>
    internal unsafe static void SerializeArray(go* p, CArchive* A_0)
    {
        if ((A_0->m_nMode & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)p->_Mysize);
        }
        else
        {
            uint count = ArchiveReadCount(A_0);
            SetSize(p, (int)count, -1);
        }
        SerializeElements(A_0, p->_Myptr, p->_Mysize);
    }
    /// <summary>
    /// Allocates a tree's sentinel head node. All three links point back to itself, which is how an
    /// empty tree looks, and the non-zero _Isnil is what stops EraseTree's walk.
    /// </summary>
    internal unsafe static std.gj* CreateHeadNode(std.gm* _Al)
    {
        std.gj* p = AllocateTreeNodes(_Al, 1);
        p->left = p;
        p->parent = p;
        p->right = p;
        p->_Isnil = 1;
        p->_Color = 1;
        return p;
    }
    /// <summary>
    /// Forwards to the std.gr overload, which frees the held node.
    /// </summary>
    internal unsafe static void FreeTempNode(std.gq* p)
    {
        FreeTempNode((std.gr*)p);
        return;
    }
    /// <summary>
    /// Grows capacity by half again, unless the grown value would pass 1073741823 elements, in
    /// which case exactly _Newsize is returned. A request larger than the grown value also wins.
    /// Example: a capacity of 10 grows to 15, so a request for 12 returns 15 and a request for 20
    /// returns 20.
    /// </summary>
    internal unsafe static uint CalculateGrowth(std.gb* p, uint _Newsize)
    {
        uint capacity = (uint)(p->_Myend - p->_Myfirst);
        if (capacity <= 1073741823 - (capacity >> 1))
        {
            uint _Newcapacity = (capacity >> 1) + capacity;
            uint result;
            if (_Newcapacity >= _Newsize) { result = _Newcapacity; }
            else { result = _Newsize; }
            return result;
        }
        return _Newsize;
    }
    internal unsafe static MarvelEntitlement** AllocateEntitlementPointers(
          std.gh* p
        , uint _Count
    )
    {
        if (_Count > 1073741823) { ThrowBadAlloc(); }
        uint bytes = _Count * 4;
        void* memory;
        if (bytes >= 4096) { memory = AllocateAligned(bytes); }
        else
        {
            if (bytes != 0) { memory = @new(bytes); }
            else { memory = null; }
        }
        return (MarvelEntitlement**)memory;
    }
    internal unsafe static std.gj* AllocateTreeNodes(std.gm* p, uint _Count)
    {
        if (_Count > 153391689) { ThrowBadAlloc(); }
        uint bytes = _Count * 28;
        void* memory;
        if (bytes >= 4096) { memory = AllocateAligned(bytes); }
        else
        {
            if (bytes != 0) { memory = @new(bytes); }
            else { memory = null; }
        }
        return (std.gj*)memory;
    }
    internal unsafe static void FreeTempNode(std.gs* p)
    {
        FreeTempNode((std.gr*)p);
        return;
    }
    /// <summary>
    /// Frees the held node using the same 28-byte size that AllocateTreeNodes gives each node. A
    /// null node pointer is ignored.
    /// </summary>
    internal unsafe static void FreeTempNode(std.gr* p)
    {
        void* node = p->_Ptr;
        if (node != null)
        {
            uint size = 28;
            delete(node, size);
        }
    }
    /// <summary>
    /// Copies raw 8-byte elements to or from the archive in chunks of at most 268435455 elements,
    /// so each chunk's byte count stays at or below 2147483640. A null buffer is rejected only when
    /// there is something to copy. On load, a short read throws an archive exception and stops.
    /// </summary>
    internal unsafe static void SerializeElements(
          CArchive* ar
        , CMarvelTaxyID* pElements
        , int nCount
    )
    {
        if (nCount != 0)
        {
            if (pElements == null) { AfxThrowInvalidArgException(); }
        }
        if ((ar->m_nMode & 1) == 0)
        {
            uint remaining = (uint)nCount;
            for (CMarvelTaxyID* data = pElements; remaining > 0;)
            {
                uint chunk = remaining > 268435455 ? 268435455 : remaining;
                ArchiveWrite(ar, data, chunk * 8);
                remaining = remaining - chunk;
                data = data + chunk;
            }
        }
        else
        {
            uint remaining = (uint)nCount;
            for (CMarvelTaxyID* data = pElements; remaining > 0;)
            {
                uint chunk = remaining > 268435455 ? 268435455 : remaining;
                uint bytes = chunk * 8;
                if (ArchiveRead(ar, data, bytes) != bytes)
                {
                    AfxThrowArchiveException(0x3, 0);
                    return;
                }
                remaining = remaining - chunk;
                data = data + chunk;
            }
        }
    }
    /// <summary>
    /// Follows the same chunked protocol as the CMarvelTaxyID overload, but for 4-byte elements.
    /// That allows chunks of up to 536870911 elements, at most 2147483644 bytes each.
    /// </summary>
    internal unsafe static void SerializeElements(
          CArchive* ar
        , MarvelClientType* pElements
        , int nCount
    )
    {
        if (nCount != 0)
        {
            if (pElements == null) { AfxThrowInvalidArgException(); }
        }
        if ((ar->m_nMode & 1) == 0)
        {
            uint remaining = (uint)nCount;
            for (MarvelClientType* data = pElements; remaining > 0;)
            {
                uint chunk = remaining > 536870911 ? 536870911 : remaining;
                ArchiveWrite(ar, data, chunk * 4);
                remaining = remaining - chunk;
                data = data + chunk;
            }
        }
        else
        {
            uint remaining = (uint)nCount;
            for (MarvelClientType* data = pElements; remaining > 0;)
            {
                uint chunk = remaining > 536870911 ? 536870911 : remaining;
                uint bytes = chunk * 4;
                if (ArchiveRead(ar, data, bytes) != bytes)
                {
                    AfxThrowArchiveException(0x3, 0);
                    return;
                }
                remaining = remaining - chunk;
                data = data + chunk;
            }
        }
    }
    /// <summary>
    /// Frees a subtree while recursing only into right children. The loop walks down the left spine
    /// and saves each node's left link before deleting the 28-byte node. The walk stops at a node
    /// whose _Isnil is set, so the sentinel head is never freed here.
    /// </summary>
    internal unsafe static void EraseTree(
          std.gk* p
        , std.gm* _Al
        , std.gj* _Rootnode
    )
    {
        if (_Rootnode->_Isnil == 0)
        {
            do
            {
                EraseTree(p, _Al, _Rootnode->right);
                std.gj* node = _Rootnode;
                _Rootnode = _Rootnode->left;
                delete((void*)node, 28);
            } while (_Rootnode->_Isnil == 0);
        }
    }
    /// <summary>
    /// Returns true only when both dates are valid (status 0) and p is strictly later than date. If
    /// either date is invalid, the result is false.
    /// </summary>
    internal unsafe static bool IsLaterDate(
          ATL.COleDateTime* p
        , ATL.COleDateTime* date
    )
    {
        if (p->m_status == 0 && 0 == date->m_status)
        {
            double left = p->m_dt;

            double leftValue;
            // Negative OLE dates keep their time-of-day fraction counting forward from the whole
            // day, so they do not compare linearly. Values below the small negative threshold are
            // mirrored around their ceiling to get a linear value. Example: -1.5 (day -1 at noon)
            // maps to -0.5 and -1.25 (day -1 at 06:00) maps to -0.75, so -1.5 correctly counts as
            // the later of the two.
            if (left > -0.000005787037037037037)
            {
                leftValue = left;
            }
            else
            {
                double ceiling = System.Math.Ceiling(left);
                leftValue = ceiling - (left - ceiling);
            }

            double rightValue;
            {
                double right = date->m_dt;
                if (right > -0.000005787037037037037)
                {
                    rightValue = right;
                }
                else
                {
                    double ceiling = System.Math.Ceiling(right);
                    rightValue = ceiling - (right - ceiling);
                }
            }

            return leftValue > rightValue;
        }
        return false;
    }
    /// <summary>
    /// Copies the selected practice's name, logo path and two reference fields into practice. It
    /// then wraps the practice in one "Practice details" metadata item whose IDs, type and modified
    /// dates all come from the selected entity. If the selection is not an IPractice, it returns
    /// null and leaves practice untouched.
    /// </summary>
    internal unsafe static IMetadata ExtractPracticeData(
          MarvelPracticeEntity* practice
        , IEntitySynchronizationData syncData
        , int options
    )
    {
        IPractice selected = syncData.SubjectEntity.SelectedEntity as IPractice;
        if (selected != null)
        {
            AssignString(&practice->m_Name, selected.Name);
            AssignString(&practice->m_LogoFileSpec, selected.LogoFileSpec);
            AssignString(&practice->m_ReferenceProfile, selected.ReferenceProfile);
            AssignString(&practice->m_ReferenceCompany, selected.ReferenceCompany);
            IMetadata metadata = new Metadata();
            MetadataItem item = new MetadataItem(selected.EntityID, selected.DomainEntityType, selected.EntityID, EntityRelationship.Sibling
                , selected.DomainEntityType, selected.EntityID, false, selected.DateModified, selected.DateModified, "Practice details");
            item.Value = selected.ToString();
            metadata.Items.Add(item);
            return metadata;
        }
        return null;
    }
    /// <summary>
    /// Returns 1 when there is nothing to resolve, or when the user closes the change-list dialog
    /// with OK. Any other dialog result returns 0.
    /// </summary>
    internal static int ConfirmChangeList(IEntitySynchronizationData pMessage)
    {
        int result = 0;
        if (pMessage.ChangeList.HasResolveItems)
        {
            if (Garrirel.Integration.Core.Integration.Instance.EntityServiceManager
                .ShowChangeList(ref pMessage) == System.Windows.Forms.DialogResult.OK)
            {
                result = 1;
            }
        }
        else
        {
            result = 1;
        }
        return result;
    }
    /// <summary>
    /// Shows the entity selection dialog and copies the chosen practice into Practice. It returns 1
    /// on success and 0 when the dialog is cancelled, the user declines the prompt, or the
    /// selection is not a practice.
    /// </summary>
    internal unsafe static int ImportMarvelPracticeData(
        MarvelPracticeEntity* Practice
    )
    {
        const uint MB_YESNO = 4;
        const int IDNO = 7;

        IEntitySynchronizationData data = TaxiIntegration
            .TaxabilityProIntegrationHelper
            .ShowEntitySelectDlg(2);

        if (data == null) { return 0; }
        
        IActivity pActivity = data.SubjectEntity.SelectedEntity as IActivity;
        // Only an activity that already has a non-zero client ID triggers the yes/no prompt, and
        // answering No aborts the import before any data is copied.
        if (
            pActivity != null && 0 != TaxiIntegration
                    .TaxabilityProSynchronisationHelper
                        .GetEntityClientID(
                              pActivity.DomainEntityType
                            , pActivity.EntityID
                         )
            && AfxMessageBox(6013u, MB_YESNO, uint.MaxValue) == IDNO
        )
        {
            return 0;
        }
        return ExtractPracticeData(Practice, data, 0) != null ? 1 : 0;
    }
    /// <summary>
    /// For the four listed behaviours, the result reflects whether the message has changes. Any
    /// other behaviour returns 0 whether or not there are changes.
    /// </summary>
    internal unsafe static int HasChangesToSynchronize(
          IEntitySynchronizationData pMessage
        , SynchronizationBehaviour* PromptState
    )
    {
        int lRet = 0;
        switch (*PromptState)
        {
        case SynchronizationBehaviour.NoPromptThenSynchronize:
        case SynchronizationBehaviour.NoPromptNoSynchronizationIfNoChanges:
        case SynchronizationBehaviour.PromptForChangeListOnly:
        case SynchronizationBehaviour.PromptForSynchronizeSelectionOnly:
            {
                lRet = pMessage.HasChanges ? 1 : 0;
            }
            break;
        default:
            break;
        }
        return lRet;
    }

    /// <summary>
    /// Appends a copy at the index equal to the current count. Example: a count of 3 grows the
    /// array to 4, copies into slot 3 and returns 3. A negative count throws. The other AddElement
    /// overloads follow the same steps with their own count field and copier.
    /// </summary>
    internal static unsafe int AddElement(
          dr* p
        , MarvelSpouse* newElement
    )
    {
        int nIndex = p->vx;
        if (nIndex < 0) { AfxThrowInvalidArgException(); }
        SetSize(p, nIndex + 1, -1);
        CopySpouse(p->vw + nIndex, newElement);
        return nIndex;
    }
    internal unsafe static int AddElement(
          du* p
        , MarvelTrustEntity* newElement
    )
    {
        int nIndex = p->np;
        if (nIndex < 0) { AfxThrowInvalidArgException(); }
        SetSize(p, nIndex + 1, -1);
        CopyTrustEntity(p->nq + nIndex, newElement);
        return nIndex;
    }
    /// <summary>
    /// Uses AssignEstateEntity as the copier, so the appended estate receives a full deep copy of
    /// its nested arrays.
    /// </summary>
    internal unsafe static int AddElement(
          dv* p
        , MarvelEstateEntity* newElement
    )
    {
        int nIndex = p->nf;
        if (nIndex < 0) { AfxThrowInvalidArgException(); }
        SetSize(p, nIndex + 1, -1);
        AssignEstateEntity(p->ng + nIndex, newElement);
        return nIndex;
    }
    internal unsafe static int AddElement(
          dw* p
        , ClientsPartnerships* newElement
    )
    {
        int nIndex = p->xf;
        if (nIndex < 0) { AfxThrowInvalidArgException(); }
        SetSize(p, nIndex + 1, -1);
        CopyPartnership(p->xg + nIndex, newElement);
        return nIndex;
    }
    internal unsafe static int AddElement(
          dx* p
        , MarvelSoleTrade* newElement
    )
    {
        int nIndex = p->ok;
        if (nIndex < 0) { AfxThrowInvalidArgException(); }
        SetSize(p, nIndex + 1, -1);
        CopySoleTrade(p->ol + nIndex, newElement);
        return nIndex;
    }
    internal unsafe static int AddElement(
          dz* p
        , MarvelSettlorEntity* newElement
    )
    {
        int nIndex = p->vf;
        if (nIndex < 0) { AfxThrowInvalidArgException(); }
        SetSize(p, nIndex + 1, -1);
        CopySettlor(p->vg + nIndex, newElement);
        return nIndex;
    }
    internal unsafe static int AddElement(
          ea* p
        , MarvelTrusteeEntity* newElement
    )
    {
        int nIndex = p->xi;
        if (nIndex < 0) { AfxThrowInvalidArgException(); }
        SetSize(p, nIndex + 1, -1);
        CopyTrustee(p->xj + nIndex, newElement);
        return nIndex;
    }
    internal unsafe static int AddElement(
          eb* p
        , MarvelPersonEntity* newElement
    )
    {
        int nIndex = p->yb;
        if (nIndex < 0) { AfxThrowInvalidArgException(); }
        SetSize(p, nIndex + 1, -1);
        CopyPersonEntity(p->yc + nIndex, newElement);
        return nIndex;
    }
    /// <summary>
    /// Follows the same count-then-elements protocol as the go overload, using vs as the count and
    /// vq as the buffer.
    /// </summary>
    internal unsafe static void SerializeArray(dq* p, CArchive* A_0)
    {
        if ((A_0->m_nMode & 1) == 0)
        {
            ArchiveWriteCount(A_0, (uint)p->vs);
        }
        else
        {
            uint count = ArchiveReadCount(A_0);
            SetSize(p, (int)count, -1);
        }
        SerializeElements(A_0, p->vq, p->vs);
    }
}
