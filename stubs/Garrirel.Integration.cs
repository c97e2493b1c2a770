// Stand-in for the maker's Garrirel.Integration framework (Core, Framework, Client, Common): the
// members the module calls. Dialogs are not shown: each call is recorded and returns the result
// that the host or a test set beforehand.
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Garrirel.Integration.Client;
using Garrirel.Integration.Client.ImportLog;
using Garrirel.Integration.Common.Messages;
using Garrirel.Integration.Framework;
using Garrirel.Integration.Framework.Base;
using Garrirel.Integration.Framework.Interfaces;

namespace Garrirel.Integration.Core
{
    public class Integration : IDisposable
    {
        public static Integration Instance { get; private set; }

        public static void Initialize(IUserContextProvider provider)
        {
            Instance = new Integration();
            IntegrationManager.Instance = new IntegrationManager(provider);
        }

        public ConfigurationServiceManager ConfigurationServiceManager { get; } = new ConfigurationServiceManager();

        public EntityServiceManager EntityServiceManager { get; } = new EntityServiceManager();

        public bool Disposed { get; private set; }

        public void Dispose()
        {
            Disposed = true;
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }

    public class IntegrationManager
    {
        private readonly IUserContextProvider userContextProvider;

        public IntegrationManager(IUserContextProvider provider)
        {
            userContextProvider = provider;
        }

        public static IntegrationManager Instance { get; internal set; }

        public List<ProviderServiceBase> BankingProviders { get; } = new List<ProviderServiceBase>();

        public int ProviderServiceRequests { get; private set; }

        public IUserContextProvider GetUserContextProvider()
        {
            return userContextProvider;
        }

        public ProviderServiceBase[] GetProviderServices(IntegrationService service)
        {
            ProviderServiceRequests++;
            return service == IntegrationService.BankingManagement ? BankingProviders.ToArray() : new ProviderServiceBase[0];
        }
    }

    public class ConfigurationServiceManager
    {
        private IConfigurationProvider provider;

        public int ShowOptionsCalls { get; private set; }

        public void ShowOptions()
        {
            ShowOptionsCalls++;
        }

        public void SetConfigurationProviderAndWrap(IConfigurationProvider configurationProvider)
        {
            provider = configurationProvider;
        }

        public IConfigurationProvider GetConfigurationProvider()
        {
            return provider;
        }
    }

    public partial class EntityServiceManager
    {
        public SynchronizationQueue SynchronizationQueue { get; } = new SynchronizationQueue();

        public event ImportData ReImport;

        public event ImportData EditClient;

        public List<string> Shown { get; } = new List<string>();

        public IWin32Window LastOwner { get; private set; }

        public Queue<IEntityData> EditResults { get; } = new Queue<IEntityData>();

        public Queue<DialogResult> ProcessResults { get; } = new Queue<DialogResult>();

        public Queue<IEntityData> UpdateResults { get; } = new Queue<IEntityData>();

        public DialogResult ChangeListResult { get; set; } = DialogResult.OK;

        public DialogResult SelectionResult { get; set; } = DialogResult.Cancel;

        public IEntitySynchronizationData Selection { get; set; }

        public void ShowImportExceptionReport(IWin32Window owner)
        {
            LastOwner = owner;
            Shown.Add("ImportExceptionReport");
        }

        public void ShowImportExceptionSummary(ImportExceptionLog log, IWin32Window owner)
        {
            LastOwner = owner;
            Shown.Add("ImportExceptionSummary");
        }

        public IEntityData Edit(CommonEntityBrokerMessage message, IWin32Window parent)
        {
            LastOwner = parent;
            Shown.Add("Edit");
            return EditResults.Count > 0 ? EditResults.Dequeue() : message;
        }

        public DialogResult ProcessMessage(ref IEntityData data)
        {
            Shown.Add("ProcessMessage");
            return ProcessResults.Count > 0 ? ProcessResults.Dequeue() : DialogResult.OK;
        }

        public IEntitySynchronizationData ToSynchronizationMessage(IEntityData data)
        {
            return data as IEntitySynchronizationData ?? new EntitySynchronizationData { Result = data.Result };
        }

        public IEntityData Update(EntityUpdateMessage message)
        {
            Shown.Add("Update");
            return UpdateResults.Count > 0 ? UpdateResults.Dequeue() : message;
        }

        public DialogResult ShowChangeList(ref IEntitySynchronizationData data)
        {
            Shown.Add("ChangeList");
            return ChangeListResult;
        }

        public DialogResult ShowEntitySelection(int entityKind, out IEntitySynchronizationData selection)
        {
            Shown.Add("EntitySelection " + entityKind);
            selection = SelectionResult == DialogResult.OK ? Selection : null;
            return SelectionResult;
        }

        public void RaiseReImport(string entityId, EntityType entityType)
        {
            ReImport?.Invoke(entityId, entityType);
        }

        public void RaiseEditClient(string entityId, EntityType entityType)
        {
            EditClient?.Invoke(entityId, entityType);
        }
    }

    public class SynchronizationQueue
    {
        public event RepositoryUpdated MessageAdded;

        public void Add(IEntityData message)
        {
            MessageAdded?.Invoke(message);
        }
    }
}

namespace Garrirel.Integration.Framework
{
    public enum MessageResult
    {
        Ok = 0,
        OK = 0,
        Resubmit,
        Reference,
        Information,
        Unreferenced,
        Warning,
        Failure,
        Rejected,
        IdentityRejected,
        Error_EntityIsLocked
    }

    public enum EntityType
    {
        Client,
        Agent,
        Certificate,
        New,
        SubsidiaryCertificate,
        Client_Person,
        Client_Trust,
        Client_Estate,
        Client_Partnership,
        Practice
    }

    public enum IntegrationService
    {
        BankingManagement
    }

    public enum SynchronizationBehaviour
    {
        NoPromptThenSynchronize,
        NoPromptNoSynchronizationIfNoChanges,
        PromptForChangeListOnly,
        PromptForSynchronizeSelectionOnly,
        PromptForAll,
        NoSynchronization
    }

    public class GeneralConfiguration
    {
        public bool DisableIntegration { get; set; }
    }

    public class BehaviourConfiguration
    {
        public bool DisableSynchronization { get; set; }
    }

    public class SynchronizationConfiguration
    {
        public BehaviourConfiguration Behaviour { get; } = new BehaviourConfiguration();
    }

    public class SystemConfiguration
    {
        public GeneralConfiguration General { get; } = new GeneralConfiguration();

        public SynchronizationConfiguration Synchronization { get; } = new SynchronizationConfiguration();
    }

    public interface IConfigurationProvider
    {
        SystemConfiguration GetSystemConfiguration();
    }

    public interface IUserContextProvider
    {
        UserContext CurrentUserContext { get; set; }
    }
}

namespace Garrirel.Integration.Framework.Base
{
    public class ProviderServiceBase
    {
    }
}

namespace Garrirel.Integration.Framework.Base.Messages
{
}

namespace Garrirel.Integration.Framework.Interfaces
{
    public interface IEntityData
    {
        MessageResult Result { get; set; }
    }

    public class ChangeList
    {
        public bool HasResolveItems { get; set; }
    }

    public class SubjectEntity
    {
        public object SelectedEntity { get; set; }
    }

    public interface IEntitySynchronizationData : IEntityData
    {
        ChangeList ChangeList { get; }

        bool HasChanges { get; }

        SubjectEntity SubjectEntity { get; }
    }

    public class EntitySynchronizationData : IEntitySynchronizationData
    {
        public MessageResult Result { get; set; }

        public ChangeList ChangeList { get; } = new ChangeList();

        public bool HasChanges { get; set; }

        public SubjectEntity SubjectEntity { get; } = new SubjectEntity();
    }

    public delegate void RepositoryUpdated(IEntityData message);

    public delegate void ImportData(string entityId, EntityType entityType);
}

namespace Garrirel.Integration.Client
{
    public class UserContext
    {
        public UserContext(string userName)
        {
            UserName = userName;
        }

        public string UserName { get; }
    }
}

namespace Garrirel.Integration.Client.ImportLog
{
    public class ImportExceptionLog
    {
        public List<string> Entries { get; } = new List<string>();

        public void Add(string entry)
        {
            Entries.Add(entry);
        }
    }
}

namespace Garrirel.Integration.Client.Log
{
}

namespace Garrirel.Integration.Common
{
}

namespace Garrirel.Integration.Common.Exceptions
{
}

namespace Garrirel.Integration.Common.Log
{
}

namespace Garrirel.Integration.Common.Utilities
{
}

namespace Garrirel.Integration.Common.Messages
{
    public class CommonEntityBrokerMessage : IEntityData
    {
        public MessageResult Result { get; set; }
    }

    public class EntityUpdateMessage : IEntityData
    {
        public MessageResult Result { get; set; }
    }
}

namespace Garrirel.Integration.Common.Xps.DataSetFramework
{
}

namespace Garrirel.Integration.Common.Xps.PracticeDataSet
{
}

namespace Garrirel.Integration.Common.Xps.PracticeDataSet.BulkInterface
{
}

namespace Garrirel.Integration.Common.Xps.DomainModel.Implementation
{
}

namespace Garrirel.Integration.Common.Xps.DomainModel.Interfaces
{
}

namespace Garrirel.Integration.Common.Xps.DomainModel.Interfaces.Collection
{
}

namespace Garrirel.Integration.Providers.Marvel.BalloonManager
{
}

namespace Garrirel.Integration.Providers.Marvel.POMLib
{
}

namespace Garrirel.Integration.Providers.Marvel.UI
{
}
