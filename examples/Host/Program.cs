/*
 * Drives the Marvel module from a console through shared singletons: Integration.Instance,
 * IntegrationManager.Instance, HostWindows.Told and ClientDatabase.Records. The module fills these
 * and the program reads them back. The integration must be started before Integration.Instance and
 * its managers are used, and DisposeIntegration comes last. Native strings come from Text, which
 * copies them into the module's arena.
 */
using System;
using Garrirel.Integration.Core;

// Does the host application's part: loading the module runs its start; then the host reads what
// the start set up, starts the integration with its connection string and user, answers one uplift
// request for a person, changes the user and stops the integration.
internal static class Program
{
    private static unsafe int Main()
    {
        Console.WriteLine("Marvel module loaded");
        Console.WriteLine("  domain initialised:     {0}", Module1.domainInitialized);
        Console.WriteLine("  native start:           {0}", Module1.initializedNative);
        Console.WriteLine("  per-process start:      {0}", Module1.initializedPerProcess);
        Console.WriteLine("  per-appdomain start:    {0}", Module1.initializedPerAppDomain);
        Console.WriteLine("  process exit list size: {0}", Module1.__exit_list_size);
        Console.WriteLine("  domain exit list size:  {0}", Module1.__exit_list_size_app_domain);
        Console.WriteLine("  runtime lock created:   {0}", Module1.IsLockCreated());

        // A 4-byte block from the arena serves as the main frame pointer; nothing here writes its
        // contents.
        CMainFrame* mainFrame = (CMainFrame*)Module1.@new(4);
        Module1.InitialiseTaxiIntegration(mainFrame, Text("Server=.;Database=Practice"), Text("anne"));
        // The cast holds only if InitialiseTaxiIntegration registered a
        // TaxablityProConfigurationProvider; any other provider makes it throw.
        var configuration = (TaxiIntegration.TaxablityProConfigurationProvider)Integration.Instance.ConfigurationServiceManager.GetConfigurationProvider();
        Console.WriteLine("Integration started");
        Console.WriteLine("  connection:             {0}", configuration.ConnectionString);
        Console.WriteLine("  user:                   {0}", CurrentUser());

        // Raising the re-import reaches the handler's OnReImport; HostWindows.Told then lists what
        // the main frame was given.
        Integration.Instance.EntityServiceManager.RaiseReImport("12", Garrirel.Integration.Framework.EntityType.Client_Person);
        Console.WriteLine("  main frame told:        {0}", string.Join("; ", HostWindows.Told));

        // Client 1 must exist in ClientDatabase before the uplift request below reads it.
        ClientDatabase.Records[1] = new ClientRecord
        {
            ID = 1, Type = MarvelClientType.Person, Title = "Mrs", FirstNames = "Jane", Surname = "Smith", RefCode = "SMI01", MaritalStatus = "Married",
            Addresses = { new ClientAddress { Type = "Home", Address = "1 High Street\r\nLeeds", Postcode = "LS1 1AA" } },
        };
        // The request is keyed by the client ID as a string, "1", and the entity type of a person.
        var request = Integration.Instance.EntityServiceManager.RequestEntityData(Garrirel.Integration.Framework.EntityType.Client_Person, "1");
        Console.WriteLine("  uplift of client 1:     {0}", request.EntityTransferData.Result);
        foreach (var entity in ((Garrirel.Integration.Common.Xps.DomainModel.Implementation.PracticeDomain)request.EntityTransferData.PracticeDomain).Entities)
        {
            Console.WriteLine("    {0,-20} {1}", entity.DomainEntityType, entity);
        }
        // Printed again after DisposeIntegration, so the two lines show the lock before and after
        // the integration stops.
        Console.WriteLine("  client 1 locked by:     {0}", ClientDatabase.Records[1].LockedBy);

        Module1.UpdateIntegrationUser(Text("bob"));
        Console.WriteLine("  user changed to:        {0}", CurrentUser());

        Module1.DisposeIntegration();
        Console.WriteLine("Integration stopped:      {0}", Integration.Instance == null);
        Console.WriteLine("  client 1 locked by:     {0}", ClientDatabase.Records[1].LockedBy ?? "nobody");
        // The exit code is 0 only when domainInitialized is 1.
        return Module1.domainInitialized == 1 ? 0 : 1;
    }

    // A native copy of the text, in the arena.
    private static unsafe sbyte* Text(string text)
    {
        // Allocates one byte per char plus one; the cast narrows each char to a signed byte,
        // keeping its low 8 bits.
        sbyte* result = (sbyte*)Module1.@new((uint)text.Length + 1);
        for (int i = 0; i < text.Length; i++)
        {
            result[i] = (sbyte)text[i];
        }
        return result;
    }

    /// <summary>
    /// Reads the user back through the manager's provider, so it shows the name after
    /// InitialiseTaxiIntegration and again after UpdateIntegrationUser.
    /// </summary>
    private static string CurrentUser() => IntegrationManager.Instance.GetUserContextProvider().CurrentUserContext.UserName;
}
