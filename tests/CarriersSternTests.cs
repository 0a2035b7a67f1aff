/*
 * Checks the Cayo stern lift. PhoneRight within 15 units moves it between 5.34 and a stop at
 * -0.929, with a subtitle and a motor sound, and a second press reverses it. The lift spawns at 12
 * units but not at 30, and beyond 25 units it halts where it is.
 */
using GTA;
using StandIn;
using Xunit;

public class CarriersSternTests : HostTest
{
    [Fact]
    public void SternLiftGoesDownToItsStopAndBackUp()
    {
        At(3091.81f, -4815.5f, 5.34f);
        Host.Run(1000);
        Entity lift = Assert.Single(Spawned("elevator_stern"));
        Assert.Equal("(3091.81, -4815.5, 5.34)", lift.Position.ToString());
        Assert.Equal(194.712f, lift.Heading);
        Assert.True(lift.IsPositionFrozen);

        // The full drop is 6.269 units, and the lift is still moving after 12 s but settled by 13
        // s.
        Press(Control.PhoneRight, 12000);
        Assert.Equal(new[] { "subtitle: Moving Cayo Carrier Stern Elevator Elevator Down" }, Host.Shown);
        Assert.Equal("ELEVATOR_MOTOR", Host.SoundOn(lift));
        Assert.True(lift.Position.Z > -0.929f);
        Host.Run(1000);
        Assert.Equal(-0.929f, lift.Position.Z);
        Assert.Null(Host.SoundOn(lift));
        Assert.Empty(Host.SoundIds);

        Press(Control.PhoneRight, 13000);
        Assert.Equal("subtitle: Moving Cayo Carrier Stern Elevator Elevator Up", Host.Shown[1]);
        Assert.Equal(5.34f, lift.Position.Z);

        Host.AbortAll();
        Assert.False(lift.Exists());
    }

    [Fact]
    public void APressTogglesWithinFifteenUnitsAndNothingMovesBeyondTwentyFive()
    {
        // Thirty units off is outside the spawn range, so no lift exists yet.
        At(3091.81f, -4845.5f, 5.34f);
        Host.Run(1000);
        Assert.Empty(Spawned("elevator_stern"));

        At(3091.81f, -4827.5f, 5.34f);
        Host.Run(1000);
        Entity lift = Assert.Single(Spawned("elevator_stern"));
        Press(Control.PhoneRight, 2000);
        Press(Control.PhoneRight, 100);
        Assert.Equal("subtitle: Moving Cayo Carrier Stern Elevator Elevator Up", Host.Shown[1]);

        // Twenty units away is beyond 15, so this press is ignored and no subtitle is added.
        At(3091.81f, -4835.5f, 5.34f);
        Press(Control.PhoneRight, 100);
        Assert.Equal(2, Host.Shown.Count);

        At(3091.81f, -4845.5f, 5.34f);
        float stoppedAt = lift.Position.Z;
        Host.Run(1000);
        Assert.Equal(stoppedAt, lift.Position.Z);
    }
}
