/*
 * Checks that 17 IPLs are loaded and two white, long-range Aircraft Carrier blips are added on the
 * first frame. Later frames add nothing more, and aborting removes the blips.
 */
using System.Linq;
using GTA;
using StandIn;
using Xunit;

public class CarriersIPLsTests : HostTest
{
    [Fact]
    public void LoadsTheIplsAndShowsBothCarrierBlipsUntilAborted()
    {
        Host.Run(Host.FrameMs);

        Assert.Equal(17, Host.Ipls.Count);
        Assert.Contains("m24_1_carrier_ladders", Host.Ipls);
        Assert.Equal(new[] { "(3067.4, -4650.11, 15.26)", "(-3249.74, 3867.8, 15.26)" }, Host.Blips.Select(blip => blip.Position.ToString()));
        Assert.All(Host.Blips, blip =>
        {
            Assert.Equal("Aircraft Carrier", blip.Name);
            Assert.Equal(BlipSprite.NavalCarrier, blip.Sprite);
            Assert.Equal(BlipColor.White, blip.Color);
            Assert.False(blip.IsShortRange);
        });

        // A thousand more frames leave both counts unchanged, so the loading runs only once.
        Host.Run(1000 * Host.FrameMs);
        Assert.Equal(2, Host.Blips.Count);
        Assert.Equal(17, Host.Ipls.Count);
        Host.AbortAll();
        Assert.Empty(Host.Blips);
    }
}
