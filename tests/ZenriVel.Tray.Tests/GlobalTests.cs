/*
 * Checks that Global.Init throws on a provider without a logger factory and leaves IsInitialized
 * false.
 */
using Microsoft.Extensions.DependencyInjection;
using ZenriVel.DotNetShared;

namespace ZenriVel.Tray.Tests;

public class GlobalTests
{
    [Fact]
    public void Init_LeavesIsInitializedFalseWhenTheLogFactoryCannotBeResolved()
    {
        Assert.Throws<InvalidOperationException>(() => Global.Init(new ServiceCollection().BuildServiceProvider()));
        Assert.False(Global.IsInitialized);
    }
}
