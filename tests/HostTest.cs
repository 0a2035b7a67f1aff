using System.Linq;
using GTA;
using GTA.Math;
using StandIn;
using Xunit;

// The stand-in's world is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts each test from a reset world with every script created, as the game's host does.
/// </summary>
public abstract class HostTest
{
    protected HostTest()
    {
        Host.Reset();
        Host.Start(typeof(CarriersIPLs).Assembly);
    }

    protected static void At(float x, float y, float z)
    {
        Game.Player.Character.Position = new Vector3(x, y, z);
    }

    /// <summary>
    /// Presses the control on the next frame, then runs frames for ms.
    /// </summary>
    protected static void Press(Control control, int ms = Host.FrameMs)
    {
        Host.Press(control);
        Host.Run(ms);
    }

    protected static Entity[] Spawned(string model)
    {
        return Host.Entities.Where(entity => entity.Model.ToString() == model).ToArray();
    }
}
