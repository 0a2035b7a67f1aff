/*
 * Checks the custom takeoff. A Context press at a marker on the carrier spawns one of three jet
 * models, invincible and with a pilot in the driver seat, at a fixed point rather than at the
 * player. The jet is tasked to taxi to TaxiTarget and, three seconds later, is sent up once into a
 * climb. The tests also cover the marker's colour and help text by distance, and the feed messages
 * shown when a jet or pilot model can't be loaded.
 */
using System;
using System.Linq;
using System.Drawing;
using GTA;
using GTA.Math;
using StandIn;
using Xunit;

public class CarriersCustomTakeoffTests : HostTest
{
    private static readonly Vector3 TaxiTarget = new Vector3(3008.07f, -4613.92f, 15.26f);

    [Fact]
    public void ContextAtTheMarkerDeploysAJetThatTaxisThenClimbsOnce()
    {
        At(3090.46f, -4723.01f, 27.28f);
        Press(Control.Context);
        Vehicle jet = Assert.Single(Host.Entities.OfType<Vehicle>());
        Assert.Contains(jet.Model.ToString(), new[] { "Lazer", "Hydra", "Besra" });
        Assert.Equal("feed: " + jet.Model + " spawned and taxiing!", Host.Shown.Last());
        Assert.Equal("(3097.59, -4805.81, 15.26)", jet.Position.ToString());
        Assert.Equal(20f, jet.Heading);
        Assert.True(jet.IsInvincible);
        Ped pilot = Assert.Single(Host.Entities.OfType<Ped>());
        Assert.Equal("Pilot01SMY", pilot.Model.ToString());
        Assert.Same(jet, pilot.CurrentVehicle);
        Assert.Equal(VehicleSeat.Driver, pilot.Seat);
        Assert.Equal(TaxiTarget, jet.TaskTarget);

        Host.Run(3000);
        Assert.Single(Host.Shown, "feed: Jet pulling up and climbing!");
        double nose = 20.0 * Math.PI / 180.0;
        // The climb point lies 50 units ahead along the 20° heading, plus 18.1985 up. That is x =
        // -50·sin 20° ≈ -17.10 and y = 50·cos 20° ≈ 46.98, giving about (2990.97, -4566.94,
        // 33.46).
        Vector3 climb = TaxiTarget + new Vector3((float)(-50.0 * Math.Sin(nose)), (float)(50.0 * Math.Cos(nose)), 18.1985f);
        Assert.Equal(0f, jet.Position.DistanceTo(climb), 2);
        Assert.Equal(jet.Position, pilot.Position);
    }

    [Fact]
    public void TheMarkerIsGreenWithHelpWithinFiveUnitsRedUpToOneHundredAndAPressOutsideSpawnsNothing()
    {
        At(3090.46f, -4723.01f, 27.28f);
        Host.Run(Host.FrameMs);
        Assert.Equal(Color.Green, Assert.Single(Host.Markers).Color);
        Assert.Equal("Press ~INPUT_CONTEXT~ to deploy jet", Host.HelpText);

        // Six units off the marker is outside the five-unit green radius. The marker turns red,
        // the help text is dropped and the press is ignored.
        At(3090.46f, -4729.01f, 27.28f);
        Press(Control.Context);
        Assert.Equal(Color.Red, Assert.Single(Host.Markers).Color);
        Assert.Null(Host.HelpText);
        Assert.Empty(Host.Entities.OfType<Vehicle>());

        // At exactly 100 units the marker is no longer drawn, so red holds only below that
        // distance.
        At(3090.46f, -4823.01f, 27.28f);
        Host.Run(Host.FrameMs);
        Assert.Empty(Host.Markers);
    }

    [Fact]
    public void AMissingJetOrPilotModelIsReportedAndLeavesNoJet()
    {
        foreach (VehicleHash jetModel in new[] { VehicleHash.Lazer, VehicleHash.Hydra, VehicleHash.Besra })
        {
            Host.MarkMissing(jetModel);
        }
        At(3090.46f, -4723.01f, 27.28f);
        Press(Control.Context);
        Assert.Equal("feed: Failed to spawn aircraft.", Host.Shown.Last());

        foreach (VehicleHash jetModel in new[] { VehicleHash.Lazer, VehicleHash.Hydra, VehicleHash.Besra })
        {
            Host.MarkMissing(jetModel, false);
        }
        // With the jets loadable again, a missing pilot model still fails the deploy, and no jet
        // is left in the world.
        Host.MarkMissing(PedHash.Pilot01SMY);
        Press(Control.Context);
        Assert.Equal("feed: Failed to spawn pilot.", Host.Shown.Last());
        Assert.Empty(Host.Entities.OfType<Vehicle>());
    }
}
