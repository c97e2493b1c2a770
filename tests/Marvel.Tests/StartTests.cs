/*
 * Checks the state left by loading the module: start complete, both exit lists sized, the lock
 * created. It also checks that an exception thrown in native code reaches the managed caller as a
 * CInvalidArgException.
 */
using System.Threading;
using Xunit;

namespace Marvel.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoadingTheModuleRunsItsStart()
        {
            Assert.Equal(1, Module1.domainInitialized);
            Assert.Equal(CrtImplementationDetails.Progress._Complete, Module1.initializedNative);
            Assert.Equal(CrtImplementationDetails.Progress._Complete, Module1.initializedPerAppDomain);
            // The app-domain list must have exactly its starting size, while the process list is
            // only checked against that size as a lower bound.
            Assert.Equal(32u, Module1.__exit_list_size_app_domain);
            Assert.True(Module1.__exit_list_size >= 32u);
            Assert.True(Module1.IsLockCreated());
        }

        [Fact]
        public unsafe void ANativeThrowArrivesAsAManagedException()
        {
            dy* entitlements = (dy*)Module1.@new(20);
            MarvelEntitlement* entitlement = (MarvelEntitlement*)Module1.@new(20);
            // An index of -1 makes the native call throw, and the throw must arrive as
            // CInvalidArgException.
            Assert.Throws<CInvalidArgException>(() => Module1.SetEntitlementAtGrow(entitlements, -1, entitlement));
        }
    }
}
