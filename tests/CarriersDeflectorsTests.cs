/*
 * Checks the deck deflectors. Two frozen, invincible deflector props spawn when the player is near
 * and are deleted beyond 100 m. ScriptPadRight tilts only the nearest one within ten metres,
 * easing it to -45° pitch and raising it 0.5. The deflector lowers itself again later, or on a
 * second press. A missing model is reported to the feed.
 */
using System.Linq;
using GTA;
using StandIn;
using Xunit;

public class CarriersDeflectorsTests : HostTest
{
    [Fact]
    public void NearestDeflectorTiltsUpAndGoesBackBySevenSecondsAfterThePress()
    {
        At(3042f, -4600f, 10.23f);
        Host.Run(1000);
        Entity[] deflectors = Spawned("deflector");
        Assert.Equal(new[] { "(3043.82, -4601.15, 10.2314)", "(3030.31, -4604.68, 10.2314)" }, deflectors.Select(prop => prop.Position.ToString()));
        Assert.Equal(new[] { 14.5092f, 14.6515f }, deflectors.Select(prop => prop.Heading));
        Assert.All(deflectors, prop => Assert.True(prop.IsPositionFrozen && prop.IsInvincible));

        // Pressing at the spawn point makes deflector 0 the nearest, about 2.2 m away, while
        // deflector 1 is over 12 m away.
        Press(Control.ScriptPadRight, 1700);
        Assert.Equal(-45f, deflectors[0].Rotation.X);
        Assert.Equal(10.7314f, deflectors[0].Position.Z, 4);
        Assert.Equal(0f, deflectors[1].Rotation.X);

        // Deflector 0 is still tilted 6.9 s after the press. By 8.7 s it is flat again, keeping
        // its heading and spawn position.
        Host.Run(5200);
        Assert.Equal(-45f, deflectors[0].Rotation.X);
        Host.Run(1800);
        Assert.Equal("(0, 0, 14.5092)", deflectors[0].Rotation.ToString());
        Assert.Equal("(3043.82, -4601.15, 10.2314)", deflectors[0].Position.ToString());

        Host.AbortAll();
        Assert.DoesNotContain(deflectors, prop => prop.Exists());
    }

    [Fact]
    public void OnlyTheNearestDeflectorWithinTenMetresTiltsEasedAndASecondPressLowersIt()
    {
        // From here both deflectors are about 19 m away, outside ten metres, so nothing tilts.
        At(3042f, -4620f, 10.23f);
        Host.Run(1000);
        Entity[] deflectors = Spawned("deflector");
        Press(Control.ScriptPadRight, 1700);
        Assert.All(deflectors, prop => Assert.Equal(0f, prop.Rotation.X));

        // Here deflector 1 is about 5.3 m away and deflector 0 about 8.7 m, so only the nearer one
        // moves. Eleven frames leave it partway toward -45°, which shows the tilt is eased rather
        // than set at once.
        At(3035.5f, -4603.6f, 10.23f);
        Press(Control.ScriptPadRight, 11 * Host.FrameMs);
        Assert.InRange(deflectors[1].Rotation.X, -4.5f, -2.5f);
        Assert.Equal(0f, deflectors[0].Rotation.X);

        Host.Run(1400);
        Press(Control.ScriptPadRight, 1700);
        Assert.Equal(0f, deflectors[1].Rotation.X);
        Assert.Equal(10.2314f, deflectors[1].Position.Z, 4);
    }

    [Fact]
    public void DeflectorsAreDeletedBeyondOneHundredMetresAndSpawnAgainOnReturn()
    {
        At(3042f, -4600f, 10.23f);
        Host.Run(1000);
        Entity[] first = Spawned("deflector");

        // Being 200 m away is past the 100 m limit, so both props are deleted and none respawn.
        At(3042f, -4400f, 10.23f);
        Host.Run(100);
        Assert.DoesNotContain(first, prop => prop.Exists());
        Assert.Empty(Spawned("deflector"));

        At(3042f, -4600f, 10.23f);
        Host.Run(1000);
        Assert.Equal(2, Spawned("deflector").Length);
    }

    [Fact]
    public void AMissingDeflectorModelIsReportedAndNothingSpawns()
    {
        Host.MarkMissing(new Model("deflector"));
        At(3042f, -4600f, 10.23f);
        Host.Run(100);

        Assert.Contains("feed: Invalid model: deflector", Host.Shown);
        Assert.Empty(Spawned("deflector"));
    }
}
