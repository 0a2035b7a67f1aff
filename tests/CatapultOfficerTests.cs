/*
 * Checks the catapult officer sequence. PhoneRight within 30 units spawns one officer at the
 * player, who plays a signalling animation for five seconds. The ped is then tasked to walk 10
 * units along X and Y and is deleted about ten seconds after that. Only one sequence runs at a
 * time, SetAnimation changes the animation used next, and a failed spawn lets the next press
 * retry.
 */
using System.Linq;
using GTA;
using PedSpawnScript;
using StandIn;
using Xunit;

public class CatapultOfficerTests : HostTest
{
    [Fact]
    public void OfficerSignalsForFiveSecondsThenWalksAwayAndIsDeletedTenSecondsLater()
    {
        At(3031.26f, -4581.78f, 15.26f);
        Press(Control.PhoneRight);
        Ped officer = Assert.Single(Host.Entities.OfType<Ped>());
        Assert.Equal(-1313761614, officer.Model.Hash);
        Assert.Equal("(3031.26, -4581.78, 15.26)", officer.Position.ToString());
        Assert.Equal(192.87f, officer.Heading);
        Assert.Equal("missfam1_yachtbattleonyacht02_/onyacht_signalplayer_loop_f", officer.Animation);

        // The walk target is the spawn point plus 10 on both X and Y.
        Host.Run(5000);
        Assert.Equal("(3041.26, -4571.78, 15.26)", officer.TaskTarget.ToString());
        // The officer remains 14.9 s after the press, and by 15.1 s it is gone.
        Host.Run(9900);
        Assert.True(officer.Exists());
        Host.Run(200);
        Assert.False(officer.Exists());
    }

    [Fact]
    public void OnlyOneSequenceRunsAndOnlyWithinThirtyUnits()
    {
        At(3031.26f, -4612.78f, 15.26f);
        Press(Control.PhoneRight);
        Assert.Empty(Host.Entities.OfType<Ped>());

        At(3031.26f, -4581.78f, 15.26f);
        Press(Control.PhoneRight);
        // A press during the running sequence starts no second officer.
        Press(Control.PhoneRight, 6000);
        Assert.Single(Host.Entities.OfType<Ped>());
    }

    [Fact]
    public void SetAnimationChangesTheNextSequencesAnimation()
    {
        Host.Scripts.OfType<CatapultOfficer>().Single().SetAnimation("anim_dict", "anim_name");
        At(3031.26f, -4581.78f, 15.26f);
        Press(Control.PhoneRight);

        Assert.Equal("anim_dict/anim_name", Assert.Single(Host.Entities.OfType<Ped>()).Animation);
    }

    [Fact]
    public void WhenTheOfficerCantBeCreatedTheNextPressStartsAgain()
    {
        Host.MarkMissing(new Model(-1313761614));
        At(3031.26f, -4581.78f, 15.26f);
        Press(Control.PhoneRight);
        Assert.Empty(Host.Entities.OfType<Ped>());

        // The failed press left no sequence running, so this press spawns the officer.
        Host.MarkMissing(new Model(-1313761614), false);
        Press(Control.PhoneRight);
        Assert.Single(Host.Entities.OfType<Ped>());
    }
}
