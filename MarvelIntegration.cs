internal partial class Module1 {
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static unsafe bool IsDateBefore(ATL.COleDateTime* first, ATL.COleDateTime* second) {
        bool result;
        if (*(int*)((nint)first + 8) == 0 && 0 == *(int*)((nint)second + 8)) {
            double firstValue = *(double*)first;
            double firstDate, secondDate;
            // Values above the threshold, including all positive ones, are compared unchanged.
            if (firstValue > -5.787037037037037e-06) {
                firstDate = firstValue;
            } else {
                double firstCeiling = System.Math.Ceiling(firstValue);
                // Mirrors the fraction around the ceiling so that the whole-day part stays the
                // same but the fractional part counts the other way.
                firstDate = firstCeiling - (firstValue - firstCeiling);
            }
            double secondValue = *(double*)second;
            if (secondValue > -5.787037037037037e-06) {
                secondDate = secondValue;
            } else {
                double secondCeiling = System.Math.Ceiling(secondValue);
                secondDate = secondCeiling - (secondValue - secondCeiling);
            }
            result = firstDate < secondDate;
        } else {
            result = false;
        }
        return result;
    }
    internal static void ShowOptions() {
        // Passes straight to the configuration service manager and returns nothing about what the
        // user chose.
        Garrirel.Integration.Core.Integration.Instance.ConfigurationServiceManager.ShowOptions();
    }
    internal static unsafe void ShowExceptionLogViewer(HWND__* hParentWnd) {
        // The native parent handle is wrapped so the report window is owned by the caller's
        // window.
        Garrirel.Integration.Core.Integration.Instance.EntityServiceManager.ShowImportExceptionReport((System.Windows.Forms.IWin32Window)new Win32Window(hParentWnd));
    }
    internal static unsafe void InitialiseTaxiIntegration(CMainFrame* pMainFrame, sbyte* cszConnection, sbyte* cszUser) {
        // The user context provider is built from the product name and the native user name,
        // copied into managed strings, and is handed to Initialize before any service manager on
        // Instance is touched.
        Garrirel.Integration.Core.Integration.Initialize(new TaxiIntegration.TaxablityProUserContextProvider(new string(GetProductName()), new string(cszUser)));
        TaxiIntegration.TaxablityProConfigurationProvider configurationProvider = new TaxiIntegration.TaxablityProConfigurationProvider();
        // The provider is registered first and only then given its connection string, so it is
        // already wrapped when the connection is set.
        Garrirel.Integration.Core.Integration.Instance.ConfigurationServiceManager.SetConfigurationProviderAndWrap(configurationProvider);
        configurationProvider.SetConnectionString(new string(cszConnection));
        // The handler is held in no field; its subscriptions to the service manager's events are
        // what keep it reachable.
        SynchronisationResponseHandler responseHandler = new SynchronisationResponseHandler(pMainFrame);
        Garrirel.Integration.Core.Integration.Instance.EntityServiceManager.SynchronizationQueue.MessageAdded += new Garrirel.Integration.Framework.Interfaces.RepositoryUpdated(responseHandler.OnMessageAdded);
        Garrirel.Integration.Core.Integration.Instance.EntityServiceManager.ReImport += new Garrirel.Integration.Framework.Interfaces.ImportData(responseHandler.OnReImport);
        Garrirel.Integration.Core.Integration.Instance.EntityServiceManager.EditClient += new Garrirel.Integration.Framework.Interfaces.ImportData(responseHandler.OnEditExceptionClient);
        // dataUplift is a static field shared with DisposeIntegration, which disposes it and
        // clears it.
        dataUplift = new CDataUplift(cszUser);
        Garrirel.Integration.Core.Integration.Instance.EntityServiceManager.EntityDataRequired += new System.EventHandler<Garrirel.Integration.Framework.Base.Messages.EntityUpliftEventArguments>(dataUplift.OnEntityDataRequired);
    }
    internal static unsafe void UpdateIntegrationUser(sbyte* cszUser) {
        // Goes through IntegrationManager.Instance rather than Integration.Instance and swaps the
        // current user context for one built from the native user name.
        Garrirel.Integration.Core.IntegrationManager.Instance.GetUserContextProvider().CurrentUserContext = new Garrirel.Integration.Client.UserContext(new string(cszUser));
    }
    internal static void DisposeIntegration() {
        Garrirel.Integration.Core.Integration integration = Garrirel.Integration.Core.Integration.Instance;
        // Each part is checked for null separately, so this can run when set-up never happened or
        // only partly happened.
        if (integration != null) {
            integration.Dispose();
        }
        if (dataUplift != null) {
            dataUplift.Dispose();
            // Clearing the field means a second call does not dispose the same object twice.
            dataUplift = null;
        }
    }
    internal static unsafe void ResizeString(std.aj* text, uint newSize, sbyte fill) {
        // The int at offset 16 holds the current length and the int at offset 20 holds the
        // capacity.
        uint currentSize = (uint)(*(int*)((nint)text + 16));
        // Shrinking or keeping the same size only rewrites the length and the terminator. For
        // example, going from length 10 to 4 stores 4 and writes a zero at index 4.
        if (newSize <= currentSize) {
            *(int*)((nint)text + 16) = (int)newSize;
            sbyte* buffer = (sbyte*)text;
            // With a capacity of 16 or more, the characters live in a separate block whose address
            // is stored at offset 0; below that they sit inline at the start of the object.
            bool isAllocated = 16u <= (uint)(*(int*)((nint)text + 20));
            if (isAllocated) {
                buffer = (sbyte*)(*(int*)text);
            }
            *(sbyte*)((nint)buffer + (int)newSize) = 0;
        } else {
            // Growing appends the missing number of fill characters, so going from 10 to 15
            // appends 5.
            StringAppend(text, newSize - currentSize, fill);
        }
    }
    internal static unsafe void SerializeExcludedEntities(eo* entities, CArchive* archive) {
        // When bit 0 of the int at offset 24 is clear, the count is written; when it is set, the
        // count is read and the array is resized to match before the elements are filled.
        if ((*(int*)((nint)archive + 24) & 1) == 0) {
            ArchiveWriteCount(archive, (uint)(*(int*)((nint)entities + 8)));
        } else {
            uint count = ArchiveReadCount(archive);
            SetSize(entities, (int)count, -1);
        }
        // The element pointer and count are read after any resize, so loading fills the buffer as
        // it stands once SetSize has returned.
        SerializeExcludedEntityElements(archive, (ExludedEntities*)(*(int*)((nint)entities + 4)), *(int*)((nint)entities + 8));
    }
    internal static unsafe void SetExcludedEntityAtGrow(eo* entities, int nIndex, ExludedEntities* newElement) {
        // A negative index throws; an index at or past the end grows the array to index + 1. For
        // example, index 5 on a size of 3 gives size 6.
        if (nIndex < 0) {
            AfxThrowInvalidArgException();
        }
        if (nIndex >= *(int*)((nint)entities + 8)) {
            SetSize(entities, nIndex + 1, -1);
        }
        // Each element is 8 bytes, holding two string fields at offsets 0 and 4, and each field is
        // assigned separately.
        ExludedEntities* pDest = (ExludedEntities*)(nIndex * 8 + *(int*)((nint)entities + 4));
        AssignString((ATL.ai*)pDest, (ATL.ai*)newElement);
        AssignString((ATL.ai*)((nint)pDest + 4), (ATL.ai*)((nint)newElement + 4));
    }
    internal static unsafe void SerializeExcludedEntityElements(CArchive* ar, ExludedEntities* pElements, int nCount) {
        // A null buffer is only allowed when the count is zero.
        if (nCount != 0 && pElements == null) {
            AfxThrowInvalidArgException();
        }
        if ((*(int*)((nint)ar + 24) & 1) == 0) {
            uint remaining = (uint)nCount;
            ExludedEntities* current = pElements;
            if ((uint)nCount > 0u) {
                do {
                    // The transfer is split into chunks of at most 268435455 elements, so that
                    // chunk × 8 is at most 2147483640 bytes. That amount fits in a uint byte count
                    // and in the int cast used to advance the pointer.
                    uint chunk = remaining >= 268435455u ? 268435455u : remaining;
                    // Elements are written as raw 8-byte blocks, not through any per-field
                    // serializer.
                    ArchiveWrite(ar, (void*)current, chunk * 8u);
                    remaining = remaining - chunk;
                    current = (ExludedEntities*)((int)(chunk * 8u) + (nint)current);
                } while (remaining > 0u);
            }
        } else {
            uint remaining = (uint)nCount;
            ExludedEntities* current = pElements;
            if ((uint)nCount > 0u) {
                do {
                    uint chunk = remaining >= 268435455u ? 268435455u : remaining;
                    uint bytes = chunk * 8u;
                    // A short read throws an archive exception, so a truncated archive never
                    // leaves the loop as if it had succeeded.
                    if (ArchiveRead(ar, (void*)current, bytes) != bytes) {
                        AfxThrowArchiveException(3, 0);
                        return;
                    }
                    remaining = remaining - chunk;
                    current = (ExludedEntities*)((int)(chunk * 8u) + (nint)current);
                } while (remaining > 0u);
            }
        }
    }
    internal static void ReportErrors(Garrirel.Integration.Client.ImportLog.ImportExceptionLog pLog) {
        // A null log is ignored; otherwise the summary is shown with no owner window.
        if (pLog != null) {
            Garrirel.Integration.Core.Integration.Instance.EntityServiceManager.ShowImportExceptionSummary(pLog, (System.Windows.Forms.IWin32Window)null);
        }
    }
    [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
    internal static bool ValidDate(System.DateTime _dateTime) {
        return _dateTime.Day >= 1 && _dateTime.Day <= 31
            && _dateTime.Month >= 1 && _dateTime.Month <= 12
            && _dateTime.Year >= 1 && _dateTime.Year <= 9999;
    }
    internal static Garrirel.Integration.Framework.Interfaces.IEntitySynchronizationData EditBrokerMessage(Garrirel.Integration.Common.Messages.CommonEntityBrokerMessage pBrokerMessage,
                                                                              Win32Window pParent) {
        Garrirel.Integration.Framework.Interfaces.IEntityData pEditData = null;
        Garrirel.Integration.Framework.Interfaces.IEntitySynchronizationData pSynchronizationData = null;

        //Edit the object
        pEditData = Garrirel.Integration.Core.Integration.Instance.EntityServiceManager.Edit(pBrokerMessage, pParent);
        if(Garrirel.Integration.Core.Integration.Instance.EntityServiceManager.ProcessMessage(ref pEditData) == System.Windows.Forms.DialogResult.OK) {
            // A Resubmit result starts the whole edit again on the returned data. This repeats
            // until some other result comes back, so the recursion depth equals the number of
            // resubmits.
            if(pEditData.Result == Garrirel.Integration.Framework.MessageResult.Resubmit)
                return EditBrokerMessage(pEditData as Garrirel.Integration.Common.Messages.CommonEntityBrokerMessage, pParent);

            // Only an Ok result produces synchronisation data; any other result, or a dialog not
            // closed with OK, returns null.
            if(pEditData.Result == Garrirel.Integration.Framework.MessageResult.Ok) {
                pSynchronizationData = Garrirel.Integration.Core.Integration.Instance.EntityServiceManager.ToSynchronizationMessage(pEditData);
            }
        }

        return pSynchronizationData;
    }

    internal static Garrirel.Integration.Framework.EntityType ResolveFrameWorkEntityType(int nType) {
        // Client is the default, so SoleTrader and any value not listed in the switch map to
        // Client. For example, Subscriber maps to New.
        Garrirel.Integration.Framework.EntityType type = Garrirel.Integration.Framework.EntityType.Client;

        switch((ClientType)nType) {
        case ClientType.Client: type = Garrirel.Integration.Framework.EntityType.Client; break;
        case ClientType.Agent: type = Garrirel.Integration.Framework.EntityType.Agent; break;
        case ClientType.Certificate: type = Garrirel.Integration.Framework.EntityType.Certificate; break;
        case ClientType.SoleTrader: break;
        case ClientType.Subscriber: type = Garrirel.Integration.Framework.EntityType.New; break;
        case ClientType.SubsidiaryCertificate: type = Garrirel.Integration.Framework.EntityType.SubsidiaryCertificate; break;
        }

        return type;
    }
    /* **************************************************************************
    '* Name   : ValidateSoleTradeAddress
    '*
    '* Purpose: Takes a MarvelSolTraders Sole traders address and validates it.
    '*        : then compares it with the Business or Personal address and use
    '*        : which ever appropriate and if no errors update the Sole Traders address
    '**************************************************************************/
    internal static unsafe void ValidateSoleTradeAddress(Garrirel.Integration.Client.ImportLog.ImportExceptionLog pLog,
                                                 MarvelSoleTrade* SoleTrade,
                                                 Garrirel.Integration.Common.Xps.DomainModel.Activity.UnincorporatedBody.SoleTrade.ISoleTrade pSoleTrade,
                                                 string clientEntityID,
                                                 Garrirel.Integration.Common.Xps.DomainModel.DomainEntityType clientEntityType,
                                                 Garrirel.Integration.Common.Metadata.IMetadata pSubjectMd,
                                                 int nMaxAddressLength,
                                                 int nMaxPostcodeLength) {
        // nTrades is a flag, not a count: it becomes 1 once the sole trade's address fields have
        // been filled, from the trade or from a contact.
        int nTrades = 0;
        Garrirel.Integration.Common.Xps.DomainModel.Activity.ITrade pTrade = null;
        Garrirel.Integration.Common.Xps.DomainModel.Contacts.IPostalContact pPostalContact = null;
        Garrirel.Integration.Common.Xps.DomainModel.Activity.ITrade[] pTrades = TaxiIntegration.TaxabilityProIntegrationHelper.GetTradeArray(pSoleTrade);

        if(pTrades.Length > 0) {
            // Only the first trade is used; any others are ignored.
            pTrade = pTrades[0];

            // All metadata work is skipped when pSubjectMd is null, but the address fields are
            // still assigned below.
            if(pSubjectMd != null) {
                //Client -> SoleTrader
                Garrirel.Integration.Common.Metadata.MetadataRelationship clientRelationShip = new Garrirel.Integration.Common.Metadata.MetadataRelationship(pSoleTrade.DomainEntityType, pSoleTrade.EntityID, Garrirel.Integration.Common.Metadata.EntityRelationship.Child, clientEntityType, clientEntityID);
                pSubjectMd.SignificantRelationships.Add(clientRelationShip);

                //Sole Trader -> Trade
                Garrirel.Integration.Common.Metadata.MetadataRelationship tradeRelationship = new Garrirel.Integration.Common.Metadata.MetadataRelationship(pTrade.DomainEntityType, pTrade.EntityID, Garrirel.Integration.Common.Metadata.EntityRelationship.Parent, clientEntityType, clientEntityID);
                pSubjectMd.SignificantRelationships.Add(tradeRelationship);

                System.DateTime dtModified = pTrade.DateModified;
                System.DateTime dtCreated = pTrade.DateModified;
                Garrirel.Integration.Common.Metadata.MetadataItem pMdi = new Garrirel.Integration.Common.Metadata.MetadataItem(pTrade.EntityID, pTrade.DomainEntityType, pTrade.EntityID, Garrirel.Integration.Common.Metadata.EntityRelationship.Child,
                                                                     pSoleTrade.DomainEntityType, pSoleTrade.EntityID, false, dtCreated, dtModified, "Trade details");
                pMdi.Value = pTrade.ToString();

                if(pTrade.TradeAddress == null) {
                    // A trade with no address is recorded with low relevance.
                    pMdi.Relevance = Garrirel.Integration.Common.Metadata.Relevance.Low;
                }
                pSubjectMd.Items.Add(pMdi);

                //Add the Trade address (if present)
                if(pTrade.TradeAddress != null) {
                    System.DateTime dtTradeAddress_Modified = pTrade.TradeAddress.DateModified;
                    System.DateTime dtTradeAddress_Created = pTrade.TradeAddress.DateModified;
                    Garrirel.Integration.Common.Metadata.MetadataItem pTradeMd = new Garrirel.Integration.Common.Metadata.MetadataItem(pTrade.TradeAddress.EntityID, pTrade.TradeAddress.DomainEntityType, pTrade.TradeAddress.EntityID, Garrirel.Integration.Common.Metadata.EntityRelationship.Parent,
                                                                                 pTrade.DomainEntityType, pTrade.EntityID, false, dtTradeAddress_Created, dtTradeAddress_Modified, "Trade address");
                    pTradeMd.Value = pTrade.TradeAddress.ToString();
                    pSubjectMd.Items.Add(pTradeMd);
                }
            }

            if(pTrade.TradeAddress != null) {
                nTrades = 1; //Record the fact that there was a postal address on the Trade
                // The trade address takes priority. It fills the address at offset 4 and the
                // postcode at offset 8 of the native sole trade, within the length limits given.
                AssignAddress(pLog, (ATL.ai*)((nint)SoleTrade + 4), pTrade.TradeAddress, pSoleTrade, false, false,
                     5, nMaxAddressLength);
                AssignPostcode(pLog, (ATL.ai*)((nint)SoleTrade + 8), pTrade.TradeAddress, pSoleTrade, nMaxPostcodeLength);
            }
        }

        if(pSubjectMd != null) {
            Garrirel.Integration.Common.Metadata.MetadataRelationship soleTradeRelationship = new Garrirel.Integration.Common.Metadata.MetadataRelationship(pSoleTrade.DomainEntityType,
                                                        pSoleTrade.EntityID,
                                                        Garrirel.Integration.Common.Metadata.EntityRelationship.Sibling,
                                                        clientEntityType,
                                                        clientEntityID);
            pSubjectMd.SignificantRelationships.Add(soleTradeRelationship);
        }

        //Sole Trade address check
        if(pSoleTrade != null) {
            Garrirel.Integration.Common.Xps.DomainModel.Activity.IActivityContact[] pActivityContacts = TaxiIntegration.TaxabilityProIntegrationHelper.GetActivityContactArray((Garrirel.Integration.Common.Xps.DomainModel.Contacts.IContactableEntity)pSoleTrade);
            // Every contact whose type is Address gets a metadata item, but only the first one
            // fills the address fields, and only when no trade address was used.
            for(int z = 0; z < pActivityContacts.Length; z++) {
                Garrirel.Integration.Common.Xps.DomainModel.Activity.IActivityContact pActivityContact = pActivityContacts[z];

                if(pActivityContact != null && pActivityContact.Contact != null && pActivityContact.Contact.DomainEntityType == Garrirel.Integration.Common.Xps.DomainModel.DomainEntityType.Address) {
                    Garrirel.Integration.Common.Metadata.Relevance nItemRelevance = Garrirel.Integration.Common.Metadata.Relevance.Low;

                    pPostalContact = pActivityContact.Contact as Garrirel.Integration.Common.Xps.DomainModel.Contacts.IPostalContact;

                    // The contact that supplies the address gets Medium relevance; every other
                    // address contact keeps Low.
                    if(nTrades == 0) //If there is no Trade address, use contact list address instead
                    {
                        nTrades = 1;
                        nItemRelevance = Garrirel.Integration.Common.Metadata.Relevance.Medium;
                        AssignAddress(pLog, (ATL.ai*)((nint)SoleTrade + 4), pPostalContact, pSoleTrade, false, false,
                             5, nMaxAddressLength);
                        AssignPostcode(pLog, (ATL.ai*)((nint)SoleTrade + 8), pPostalContact, pSoleTrade, nMaxPostcodeLength);
                    }

                    //Add the Business address (if present)
                    if(pSubjectMd != null) {
                        System.DateTime dtSoleTraderAddress_Modified = pPostalContact.DateModified;
                        System.DateTime dtSoleTraderAddress_Created = pPostalContact.DateModified;
                        Garrirel.Integration.Common.Metadata.MetadataItem pSoleTraderMd = new Garrirel.Integration.Common.Metadata.MetadataItem(null, pPostalContact.DomainEntityType, pPostalContact.EntityID, Garrirel.Integration.Common.Metadata.EntityRelationship.Sibling,
                                                                                                                      pSoleTrade.DomainEntityType, pSoleTrade.EntityID, false, dtSoleTraderAddress_Created,
                                                                                                                      dtSoleTraderAddress_Modified, "Sole Trade's address");
                        pSoleTraderMd.Value = pPostalContact.ToString();
                        pSoleTraderMd.Relevance = nItemRelevance;
                        pSubjectMd.Items.Add(pSoleTraderMd);
                    }
                }
            }
        }
    }

    // Are dates the same - we ignore time as we do not have it in stub system
    internal static unsafe int CompareEntitlements(MarvelEntitlement* ent1, MarvelEntitlement* ent2) {
        int nResult = 0;

        // Returns only 0 or 1. It gives 1 when aqm holds for the two dates and ent1's string at
        // offset 12 compares below ent2's, or else when ent1's date is before ent2's; otherwise it
        // gives 0.
        if(aqm((ATL.COleDateTime*)ent1, (ATL.COleDateTime*)ent2) && CompareString((ATL.ai*)((nint)ent1 + 12), GetAnsiBuffer((ATL.CSimpleString*)((nint)ent2 + 12))) < 0) {
            nResult = 1;
        }
        else if(IsDateBefore((ATL.COleDateTime*)ent1, (ATL.COleDateTime*)ent2)) {
            nResult = 1;
        }

        return nResult;
    }

    internal static unsafe int AppendArray(ff* target, ff* src) {
        int nResult;

        // Appending an array to itself throws before anything is resized.
        if((nint)target == (nint)src) {
            AfxThrowInvalidArgException();
        }

        int nOldSize = *(int*)((nint)target + 8);
        int nNewSize = nOldSize;

        // The target grows by the source count, and the destination is computed afterwards from
        // the buffer pointer as it stands after SetSize.
        SetSize(target, nOldSize + *(int*)((nint)src + 8), -1);
        // Elements are 4-byte ints, so copying starts at old size × 4 bytes into the target.
        int* pDest = (int*)(nNewSize * 4 + *(int*)((nint)target + 4));
        int* pSource = (int*)(*(int*)((nint)src + 4));
        int nCount = *(int*)((nint)src + 8);
        if(nCount != 0) {
            if(pDest == null || pSource == null) {
                AfxThrowInvalidArgException();
            }

            do {
                nCount--;
                *pDest = *pSource;
                pDest++;
                pSource++;
            } while(nCount != 0);
        }

        // Returns the old size, which is the index of the first appended element. For example,
        // target 3 plus source 2 gives size 5, copies into indexes 3 and 4, and returns 3.
        nResult = nNewSize;
        return nResult;
    }

    internal static unsafe void SerializeArray(ff* array, CArchive* archive) {
        // Uses the same direction test as SerializeExcludedEntities: bit 0 of the int at offset 24
        // clear means write the count, set means read it and resize.
        if((*(int*)((nint)archive + 24) & 1) == 0) {
            ArchiveWriteCount(archive, (uint)(*(int*)((nint)array + 8)));
        } else {
            uint nNewSize = ArchiveReadCount(archive);
            SetSize(array, (int)nNewSize, -1);
        }

        SerializeElements(archive, (int*)*(int*)((nint)array + 4), *(int*)((nint)array + 8));
    }

    internal static unsafe void SetEntitlementAtGrow(dy* array, int nIndex, MarvelEntitlement* newElement) {
        if(nIndex < 0) {
            AfxThrowInvalidArgException();
        }

        // Grows to index + 1 when needed; a negative index throws first.
        if(nIndex >= *(int*)((nint)array + 8)) {
            SetSize(array, nIndex + 1, -1);
        }

        // Each entitlement is 20 bytes: a date at offset 0, a string at offset 12 and an int at
        // offset 16. Each part is assigned on its own.
        MarvelEntitlement* pDest = (MarvelEntitlement*)(nIndex * 20 + *(int*)((nint)array + 4));
        AssignDate((CtrlEx.CDate*)pDest, (CtrlEx.CDate*)newElement);
        AssignString((ATL.ai*)((nint)pDest + 12), (ATL.ai*)((nint)newElement + 12));
        *(int*)((nint)pDest + 16) = *(int*)((nint)newElement + 16);
    }

    internal static unsafe int SafeMemoryCopy(void* _Destination, uint _DestinationSize, void* _Source, uint _SourceSize) {
        // A zero source size returns 0 before any pointer check, so null pointers are accepted in
        // that case.
        if(_SourceSize == 0u) {
            return 0;
        }

        // Follows the memcpy_s convention: a null pointer sets errno to EINVAL (22), and a
        // destination smaller than the source sets ERANGE (34). Both also call the
        // invalid-parameter handler and return that code.
        if(_Destination == null) {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }

        if(_Source == null) {
            *_errno() = 22;
            _invalid_parameter_noinfo();
            return 22;
        }

        if(_DestinationSize < _SourceSize) {
            *_errno() = 34;
            _invalid_parameter_noinfo();
            return 34;
        }

        // memmove is used, so overlapping ranges are copied correctly.
        memmove(_Destination, _Source, _SourceSize);
        return 0;
    }

    internal static unsafe void SelectBusinessDoDataExchange(CSelectBusinessDlg* dialog, CDataExchange* pDX) {
        // The base dialog exchange runs first, then the three controls are bound to windows
        // embedded in the dialog object. ID 1 is IDOK, whose window at offset 4504 is the one
        // SelectBusinessUpdateOkButton enables.
        ExDialogDoDataExchange((CtrlEx.CExDialog*)dialog, pDX);
        DDX_Control(pDX, 6019, (CWnd*)((nint)dialog + 4248));
        DDX_Control(pDX, 6020, (CWnd*)((nint)dialog + 4376));
        DDX_Control(pDX, 1, (CWnd*)((nint)dialog + 4504));
    }

    /// <summary>
    /// Ignores the dialog pointer and returns the shared message map.
    /// </summary>
    internal static unsafe AFX_MSGMAP* SelectBusinessGetMessageMap(CSelectBusinessDlg* dialog) { return GetSelectBusinessThisMessageMap(); }

    internal static unsafe void SelectBusinessUpdateOkButton(CSelectBusinessDlg* dialog) {
        // LB_GETCURSEL
        int nItemFocused = SendMessageA((HWND__*)(*(int*)((nint)dialog + 4280)), 392u, 0u, 0);
        int nItemFocusedTrans;
        // When nothing is selected the call returns a negative value, which maps to 0 and disables
        // the OK button; any selection enables it.
        if(nItemFocused < 0) {
            nItemFocusedTrans = 0;
        } else {
            nItemFocusedTrans = 1;
        }
        WndEnableWindow((CWnd*)((nint)dialog + 4504), nItemFocusedTrans);
    }

    internal static unsafe int SelectBusinessGetControlLayout(CSelectBusinessDlg* dialog, int nControlID) {
        // Gives a layout code per control ID; IDs not listed get 1, the same code as 6017.
        switch(nControlID) {
        case 1:
        case 2:
        case 9: return 16;
        case 6017: return 1;
        case 6019: return 6;
        case 6020: return 16;
        default: break;
        }

        return 1;
    }

    internal static unsafe void SelectBusinessOnSelect(CSelectBusinessDlg* dialog) {
        // LB_GETCURSEL
        int nItem = SendMessageA((HWND__*)(*(int*)((nint)dialog + 4280)), 392u, 0u, 0);
        // With no selection nothing happens and the dialog stays open.
        if(nItem >= 0) {
            HWND__* hControlWnd = (HWND__*)(*(int*)((nint)dialog + 4280));
            // LB_GETITEMDATA
            *(int*)((nint)dialog + 4640) = SendMessageA(hControlWnd, 409u, (uint)nItem, 0);
            BCGPDialogOnOK((CBCGPDialog*)dialog);
        }
    }

    internal static unsafe int AddStringElement(fe* array, sbyte* newElement) {
        // The current size is the index of the new element; the array grows by one and the string
        // is assigned into the 4-byte slot at that index, whose index is returned.
        int nIndex = *(int*)((nint)array + 8);
        if(nIndex < 0) {
            AfxThrowInvalidArgException();
        }

        SetSize(array, nIndex + 1, -1);
        AssignString((ATL.ai*)(nIndex * 4 + *(int*)((nint)array + 4)), newElement);
        return nIndex;
    }

    /// <summary>
    /// Returns the pointer unchanged and initialises nothing.
    /// </summary>
    internal static unsafe CVersionUpdate* InitializeVersionUpdate(CVersionUpdate* versionUpdate) { return versionUpdate; }

    internal static unsafe int SubmitVersionUpdate(CVersionUpdate* versionUpdate,
                            Garrirel.Integration.Common.Messages.EntityUpdateMessage message) {
        Garrirel.Integration.Framework.Interfaces.IEntityData pUpdateData = null;

        //Process the object
        message = Garrirel.Integration.Core.Integration.Instance.EntityServiceManager.Update(message) as Garrirel.Integration.Common.Messages.EntityUpdateMessage;
        // Ok and Reference return 1 at once without showing anything; every other result goes
        // through ProcessMessage first.
        if(message.Result != Garrirel.Integration.Framework.MessageResult.Ok && message.Result != Garrirel.Integration.Framework.MessageResult.Reference) {
            pUpdateData = message;
            // If the user does not confirm with OK, the update counts as failed and 0 is returned.
            if(Garrirel.Integration.Core.Integration.Instance.EntityServiceManager.ProcessMessage(ref pUpdateData) != System.Windows.Forms.DialogResult.OK) {
                return 0;
            }

            // The switch reads message.Result, the object that was passed into ProcessMessage by
            // ref, not whatever pUpdateData holds afterwards.
            switch(message.Result) {
            case Garrirel.Integration.Framework.MessageResult.Information:
            case Garrirel.Integration.Framework.MessageResult.Unreferenced:
            case Garrirel.Integration.Framework.MessageResult.Warning:
            case Garrirel.Integration.Framework.MessageResult.Failure:
            case Garrirel.Integration.Framework.MessageResult.Rejected:
            case Garrirel.Integration.Framework.MessageResult.IdentityRejected:
                return 0;
            case Garrirel.Integration.Framework.MessageResult.Ok:
            case Garrirel.Integration.Framework.MessageResult.Reference:
                return 1;
            case Garrirel.Integration.Framework.MessageResult.Resubmit:
                // Resubmit sends the message through Update again, repeating until a final result
                // or a cancel; versionUpdate is only passed along.
                return SubmitVersionUpdate(versionUpdate, message);
            default:
                return 0;
            }
        }

        return 1;
    }
}
