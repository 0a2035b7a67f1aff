/*
 * Checks the catapult slider. A Context press within ten units of either track start spawns a
 * catapult prop there. After the press's five-second wait, the prop slides at 30 units per second
 * toward its track's target and is deleted on arrival. The tests cover the timing, each track's
 * own start and heading, the PhoneLeft reset, the spawn radius and the wooden-box fallback.
 */
using GTA;
using GTA.Math;
using StandIn;
using Xunit;

public class CarriersCatapultsSliderTests : HostTest
{
    private static readonly Vector3 Start1 = new Vector3(3040.27f, -4589.71f, 14.4014f);
    private static readonly Vector3 Start2 = new Vector3(3027.47f, -4593.14f, 14.3734f);

    [Fact]
    public void CatapultWaitsFiveSecondsThenSlidesToItsTargetAndIsDeleted()
    {
        At(Start1.X, Start1.Y, Start1.Z);
        Press(Control.Context);
        Entity catapult = Assert.Single(Spawned("catapult"));
        Assert.Equal(19.1684f, catapult.Heading);
        Assert.False(catapult.IsCollisionEnabled);
        // The press's tick waited 5 s, then made the first step of 30 units/s from the start.
        Assert.InRange(Game.GameTime, 5000, 5300);
        Assert.Equal(0.99f, catapult.Position.DistanceTo(Start1), 3);

        // Start1 lies about 70.8 units from the target (3018.05, -4522.45), which takes about 2.36
        // s at 30 units/s. After 0.99 + 2.3 × 30 ≈ 70 units the prop still exists, and 200 ms
        // later it has arrived and been deleted.
        Host.Run(2300);
        Assert.True(catapult.Exists());
        Host.Run(200);
        Assert.False(catapult.Exists());
        Assert.Equal("(3018.05, -4522.45, 14.4014)", catapult.Position.ToString());
    }

    [Fact]
    public void EachTrackSlidesFromItsOwnStartAndPhoneLeftResetsTrackOneFirst()
    {
        At(Start1.X, Start1.Y, Start1.Z);
        Press(Control.Context);
        At(Start2.X, Start2.Y, Start2.Z);
        Press(Control.Context);
        Entity[] catapults = Spawned("catapult");
        Assert.Equal(15.2813f, catapults[1].Heading);
        Assert.Equal(0.99f, catapults[1].Position.DistanceTo(Start2), 3);

        // Three seconds is longer than track two's whole slide, so its catapult is gone by now.
        // Track one's catapult is back at its start with its original heading.
        Press(Control.PhoneLeft, 3000);
        Assert.Equal(Start1, catapults[0].Position);
        Assert.Equal(19.1684f, catapults[0].Heading);
        Assert.True(catapults[0].Exists());
        Assert.False(catapults[1].Exists());
        Assert.Equal("(3009.17, -4524.74, 14.3734)", catapults[1].Position.ToString());
    }

    [Fact]
    public void APressSpawnsACatapultOnlyWithinTenUnitsOfAStart()
    {
        // Eleven units along Y is just outside the ten-unit radius, while nine units is inside it.
        At(Start1.X, Start1.Y + 11f, Start1.Z);
        Press(Control.Context);
        Assert.Empty(Spawned("catapult"));

        At(Start1.X, Start1.Y + 9f, Start1.Z);
        Press(Control.Context);
        Assert.Single(Spawned("catapult"));
    }

    [Fact]
    public void AWoodenBoxSlidesWhenTheCatapultModelIsMissingAndAbortDeletesIt()
    {
        Host.MarkMissing(new Model("catapult"));
        At(Start1.X, Start1.Y, Start1.Z);
        Press(Control.Context);
        Host.Run(1000);
        Entity box = Assert.Single(Spawned("prop_box_wood01a"));
        // About a second at 30 units/s puts the box roughly 30 units out, which is past this
        // 20-unit check.
        Assert.True(box.Position.DistanceTo(Start1) > 20f);

        Host.AbortAll();
        Assert.False(box.Exists());
    }
}
