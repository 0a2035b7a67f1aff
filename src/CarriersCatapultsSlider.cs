/*
 * Lets the player launch a prop along one of two fixed deck tracks. Pressing the context control
 * within 10 units of a track's start spawns a prop there with collision off, and later ticks slide
 * it toward that track's end until it is deleted on arrival. Each track has its own prop field,
 * ready flag and cooldown time, and the spawn, move, reset and abort paths all read and write that
 * same per-track state. A spawn pauses this script for five seconds before it sets the ready flag,
 * so a prop only starts moving after that delay. The phone-left control sends a live prop back to
 * its start and stops it there.
 */
using System;
using GTA;
using GTA.Math;

public class CarriersCatapultsSlider : Script
{
    /// <summary>
    /// Holds the live prop for its track, or null once it has been deleted on arrival or on abort;
    /// a new spawn deletes the old prop first, so a track has at most one prop at a time.
    /// </summary>
    private Prop catapultProp1;
    private Prop catapultProp2;
    /// <summary>
    /// True only from the end of a spawn's five-second pause until arrival or reset; MoveCatapult
    /// is called only while it is set.
    /// </summary>
    private bool isCatapultReady1 = false;
    private bool isCatapultReady2 = false;
    private const float MOVE_SPEED = 30f;
    private const float SPAWN_RADIUS = 10f;
    private const float RESET_RADIUS = 50f;
    /// <summary>
    /// Spawning on a track is allowed once DateTime.Now passes this time; MinValue lets the first
    /// press through at once.
    /// </summary>
    private DateTime catapultCooldown1 = DateTime.MinValue;
    private DateTime catapultCooldown2 = DateTime.MinValue;
    private const int COOLDOWN_SECONDS = 1;
    private Vector3 spawnLocation1 = new Vector3(3040.27f, -4589.71f, 14.4014f);
    private Vector3 targetLocation1 = new Vector3(3018.05f, -4522.45f, 14.4014f);
    private Vector3 spawnLocation2 = new Vector3(3027.47f, -4593.14f, 14.3734f);
    private Vector3 targetLocation2 = new Vector3(3009.17f, -4524.74f, 14.3734f);
    private float spawnHeading1 = 19.1684f;
    private float spawnHeading2 = 15.2813f;
    private const int MODEL_LOAD_TIMEOUT = 10000;
    private const string CATAPULT_MODEL = "catapult";
    /// <summary>
    /// With FRAME_SKIP at 1 the counter goes from 0 to 1, the 1 &lt; 1 check fails and the counter
    /// resets, so the body runs every tick; a value of 3 would run it every third tick.
    /// </summary>
    private int frameCounter = 0;
    private const int FRAME_SKIP = 1;

    public CarriersCatapultsSlider()
    {
        Tick += OnTick;
        Aborted += OnAborted;
    }

    private void OnTick(object sender, EventArgs e)
    {
        frameCounter++;
        if (frameCounter < FRAME_SKIP) return;
        frameCounter = 0;

        Ped player = Game.Player.Character;
        if (player == null || !player.Exists()) return;

        Vector3 playerPosition = player.Position;

        // The 10-unit radius and the cooldown must both hold before the key is checked.
        if (playerPosition.DistanceTo(spawnLocation1) <= SPAWN_RADIUS && DateTime.Now > catapultCooldown1)
        {
            if (Game.IsControlJustPressed(GTA.Control.Context))
            {
                SpawnCatapult(1, spawnLocation1, targetLocation1, spawnHeading1);
            }
        }

        if (playerPosition.DistanceTo(spawnLocation2) <= SPAWN_RADIUS && DateTime.Now > catapultCooldown2)
        {
            if (Game.IsControlJustPressed(GTA.Control.Context))
            {
                SpawnCatapult(2, spawnLocation2, targetLocation2, spawnHeading2);
            }
        }

        // A prop that exists but is not ready, because it is still in its spawn pause or has been
        // reset, stays where it is.
        if (catapultProp1 != null && catapultProp1.Exists() && isCatapultReady1)
        {
            MoveCatapult(catapultProp1, targetLocation1);
        }

        if (catapultProp2 != null && catapultProp2.Exists() && isCatapultReady2)
        {
            MoveCatapult(catapultProp2, targetLocation2);
        }

        if (Game.IsControlJustPressed(GTA.Control.PhoneLeft))
        {
            ResetNearestCatapult(playerPosition);
        }
    }

    private void SpawnCatapult(int catapultNumber, Vector3 spawnLoc, Vector3 targetLoc, float heading)
    {
        // Falls back to a plain crate model when the named model is not valid; if neither model is
        // valid, nothing is spawned and no state changes.
        Model catapultModel = new Model(CATAPULT_MODEL);
        if (!catapultModel.IsValid)
        {
            catapultModel = new Model("prop_box_wood01a");
            if (!catapultModel.IsValid) return;
        }

        // Blocks for up to 10 s while the model streams; on timeout the spawn is abandoned and the
        // track state is untouched.
        if (!RequestModel(catapultModel, MODEL_LOAD_TIMEOUT)) return;

        Prop catapult = World.CreateProp(catapultModel, spawnLoc, Vector3.Zero, false, true);
        if (catapult == null || !catapult.Exists())
        {
            catapultModel.MarkAsNoLongerNeeded();
            return;
        }

        catapult.Heading = heading;
        // With collision disabled, other entities pass through the prop while its position is
        // rewritten each tick.
        catapult.IsCollisionEnabled = false;

        if (catapultNumber == 1)
        {
            // Any earlier prop on this track is deleted before the new one takes its place, and
            // the cooldown is set one second past now.
            if (catapultProp1 != null && catapultProp1.Exists()) catapultProp1.Delete();
            catapultProp1 = catapult;
            catapultCooldown1 = DateTime.Now.AddSeconds(COOLDOWN_SECONDS);
        }
        else
        {
            if (catapultProp2 != null && catapultProp2.Exists()) catapultProp2.Delete();
            catapultProp2 = catapult;
            catapultCooldown2 = DateTime.Now.AddSeconds(COOLDOWN_SECONDS);
        }

        catapultModel.MarkAsNoLongerNeeded();
        // Wait suspends this script's tick for five seconds, so neither track handles input,
        // movement or reset meanwhile; the existence check afterwards skips the ready flag if the
        // prop is gone.
        Wait(5000);

        if (catapult != null && catapult.Exists())
        {
            SetCatapultReady(catapultNumber);
        }
    }

    private bool RequestModel(Model model, int timeoutMs)
    {
        // Polls every 100 ms against wall-clock time until the model loads or timeoutMs has
        // passed, which with 10000 is about 100 polls; on failure it releases the model before
        // returning false.
        model.Request();
        DateTime startTime = DateTime.Now;
        while (!model.IsLoaded && (DateTime.Now - startTime).TotalMilliseconds < timeoutMs)
        {
            Wait(100);
        }
        if (!model.IsLoaded)
        {
            model.MarkAsNoLongerNeeded();
            return false;
        }
        return true;
    }

    private void SetCatapultReady(int catapultNumber)
    {
        if (catapultNumber == 1)
        {
            isCatapultReady1 = true;
        }
        else
        {
            isCatapultReady2 = true;
        }
    }

    private void MoveCatapult(Prop catapult, Vector3 targetLocation)
    {
        if (catapult == null || !catapult.Exists()) return;

        Vector3 directionToTarget = targetLocation - catapult.Position;
        float distanceToTarget = directionToTarget.Length();

        // Within 0.1 units the prop is snapped to the target and deleted, and the matching track
        // is found by reference so that its field and ready flag are cleared, which lets that
        // track spawn again.
        if (distanceToTarget < 0.1f)
        {
            catapult.Position = targetLocation;
            catapult.Delete();
            if (catapult == catapultProp1)
            {
                isCatapultReady1 = false;
                catapultProp1 = null;
            }
            else if (catapult == catapultProp2)
            {
                isCatapultReady2 = false;
                catapultProp2 = null;
            }
        }
        else
        {
            directionToTarget.Normalize();
            // The step is scaled by frame time to give 30 units per second, and Math.Min keeps the
            // last step from overshooting; at 60 fps a step is 30 × 0.0167 ≈ 0.5 units, so track
            // 1's run of about 70.8 units takes about 2.4 s.
            float moveAmount = MOVE_SPEED * Game.LastFrameTime;
            Vector3 movement = directionToTarget * Math.Min(moveAmount, distanceToTarget);
            catapult.Position += movement;
        }
    }

    private void ResetNearestCatapult(Vector3 playerPosition)
    {
        // Track 1 is tried first and wins whenever it is within 50 units, even if track 2 is
        // closer; track 2 is reset only when track 1 does not qualify.
        if (catapultProp1 != null && catapultProp1.Exists() && catapultProp1.Position.DistanceTo(playerPosition) <= RESET_RADIUS)
        {
            ResetCatapult(1);
        }
        else if (catapultProp2 != null && catapultProp2.Exists() && catapultProp2.Position.DistanceTo(playerPosition) <= RESET_RADIUS)
        {
            ResetCatapult(2);
        }
    }

    private void ResetCatapult(int catapultNumber)
    {
        if (catapultNumber == 1 && catapultProp1 != null && catapultProp1.Exists())
        {
            // The prop is moved back rather than deleted, and since only a spawn sets the ready
            // flag, it stays parked at the start until the next spawn on this track replaces it.
            catapultProp1.Position = spawnLocation1;
            catapultProp1.Heading = spawnHeading1;
            catapultCooldown1 = DateTime.Now.AddSeconds(COOLDOWN_SECONDS);
            isCatapultReady1 = false;
        }
        else if (catapultNumber == 2 && catapultProp2 != null && catapultProp2.Exists())
        {
            catapultProp2.Position = spawnLocation2;
            catapultProp2.Heading = spawnHeading2;
            catapultCooldown2 = DateTime.Now.AddSeconds(COOLDOWN_SECONDS);
            isCatapultReady2 = false;
        }
    }

    private void OnAborted(object sender, EventArgs e)
    {
        // On abort, any live prop on either track is deleted, and the named model is released if
        // it is loaded.
        if (catapultProp1 != null && catapultProp1.Exists())
        {
            catapultProp1.Delete();
            catapultProp1 = null;
        }
        if (catapultProp2 != null && catapultProp2.Exists())
        {
            catapultProp2.Delete();
            catapultProp2 = null;
        }
        Model catapultModel = new Model(CATAPULT_MODEL);
        if (catapultModel.IsLoaded)
        {
            catapultModel.MarkAsNoLongerNeeded();
        }
    }
}
