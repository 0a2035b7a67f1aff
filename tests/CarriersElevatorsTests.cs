/*
 * Checks the carrier deck elevators at Zancudo and Cayo. PhoneRight near a deck starts it down or
 * up, shows a subtitle and plays a motor sound on the prop. A press mid-travel reverses the deck,
 * and on arrival the sound stops and its id is released. Beyond 25 m a deck ignores presses and
 * halts until the player returns.
 */
using GTA;
using StandIn;
using Xunit;

public class CarriersElevatorsTests : HostTest
{
    [Fact]
    public void ZancudoDeckGoesDownWithItsMotorAndBackUp()
    {
        At(-3199.99f, 4003.72f, 12.7613f);
        Host.Run(1000);
        Entity deck = Assert.Single(Spawned("elevator_deck"));
        Assert.Equal("(-3199.99, 4003.72, 12.7613)", deck.Position.ToString());
        Assert.Equal(176.578f, deck.Heading);
        Assert.True(deck.IsPositionFrozen && deck.IsCollisionEnabled && deck.IsDynamic);

        // The deck sinks roughly 0.5 units per second, so 10 s puts it about 5 units below
        // 12.7613.
        Press(Control.PhoneRight, 10000);
        Assert.Equal(new[] { "subtitle: Moving Zancudo Carrier Elevator Down" }, Host.Shown);
        Assert.Equal("ELEVATOR_MOTOR", Host.SoundOn(deck));
        Assert.InRange(deck.Position.Z, 7.7f, 7.8f);
        Host.Run(8000);
        Assert.InRange(deck.Position.Z, 3.7f, 3.76f);
        // The bottom stop is 3.6613, which is 9.1 below the top, and reaching it ends the motor
        // sound.
        Host.Run(300);
        Assert.Equal(3.6613f, deck.Position.Z);
        Assert.Null(Host.SoundOn(deck));
        Assert.Empty(Host.SoundIds);

        // 18.3 s at the same rate covers the 9.1 units back up.
        Press(Control.PhoneRight, 18300);
        Assert.Equal("subtitle: Moving Zancudo Carrier Elevator Up", Host.Shown[1]);
        Assert.Equal(12.7613f, deck.Position.Z);

        // Aborting mid-travel deletes the deck and leaves no sound playing.
        Press(Control.PhoneRight, 1000);
        Host.AbortAll();
        Assert.False(deck.Exists());
        Assert.Empty(Host.Sounds);
    }

    [Fact]
    public void APressMidTravelTurnsTheCayoDeckBackAtOnce()
    {
        At(3080.46f, -4645.74f, 12.8214f);
        Host.Run(1000);
        Entity deck = Assert.Single(Spawned("elevator_deck"));
        Press(Control.PhoneRight, 2000);
        float lowest = deck.Position.Z;
        Press(Control.PhoneRight, 1000);

        Assert.Equal(new[] { "subtitle: Moving Cayo Carrier Elevator Down", "subtitle: Moving Cayo Carrier Elevator Up" }, Host.Shown);
        Assert.True(lowest < 11.9f && deck.Position.Z > lowest + 0.4f);
    }

    [Fact]
    public void BeyondTwentyFiveMetresADeckNeitherTogglesNorMovesAndGoesOnWhenThePlayerReturns()
    {
        At(-3199.99f, 4003.72f, 12.7613f);
        Host.Run(1000);
        Entity deck = Assert.Single(Spawned("elevator_deck"));
        Press(Control.PhoneRight, 2000);

        // The player is now 30 m from the deck, past the 25 m range.
        At(-3199.99f, 3973.72f, 12.7613f);
        float stoppedAt = deck.Position.Z;
        Press(Control.PhoneRight, 2000);
        Assert.Equal(stoppedAt, deck.Position.Z);
        Assert.Single(Host.Shown);

        At(-3199.99f, 4003.72f, 12.7613f);
        Host.Run(1000);
        // Back in range, a second of travel drops the deck about another 0.5.
        Assert.InRange(deck.Position.Z, stoppedAt - 0.55f, stoppedAt - 0.45f);
    }
}
