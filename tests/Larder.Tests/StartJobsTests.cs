using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

public class StartJobsTests : SandboxTest
{
    [Fact]
    public void StartRegistersAndOnDestroyTakesEverythingOff()
    {
        World.Frames(5);
        Assert.Contains(World.Log, line => line.Contains("Larder registered"));
        Assert.NotNull(World.Capability<Func<int>>("cyribex.larder.foodslots.count"));
        Assert.Contains("Player.OnSpawned", Sandbox.LarderPatches());
        World.Dispose();
        Assert.Empty(Sandbox.LarderPatches());
        Assert.Null(World.Capability<Func<int>>("cyribex.larder.foodslots.count"));
    }
}
