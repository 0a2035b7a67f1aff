/*
 * Keeps four deflector props at fixed spots on the two carriers. Each one is spawned when the
 * player comes within 100 m and deleted beyond that. Every tick the script advances any running
 * tilt animation and lets the ScriptPadRight control toggle the nearest idle deflector within 10
 * m. It also lowers a tilted deflector 7000 ms of game time after it was raised. Each Deflector
 * holds its prop plus the flags and PropTransform shared by TiltDeflectorUp, TiltDeflectorDown and
 * AnimateDeflector: a tilt only sets up start and end poses, and the per-tick animation does the
 * moving. Aborting the script deletes the props that still exist.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;

public class CarriersDeflectors : Script
{
    // ------------------------------------------------------------
    //  MEMBERS
    // ------------------------------------------------------------

    private List<Deflector> deflectors = new List<Deflector>();

    /// <summary>
    /// Seconds of animation time a tilt takes; with the 30 ms interval it spans 1.5 / 0.03 = 50
    /// ticks.
    /// </summary>
    private const float ANIMATION_DURATION = 1.5f;
    /// <summary>
    /// Degrees subtracted from the prop's X rotation when tilting up.
    /// </summary>
    private const float TILT_ANGLE = 45.0f;
    /// <summary>
    /// Metres the prop is raised on Z while tilted up.
    /// </summary>
    private const float POSITION_OFFSET = 0.5f;
    private const float PLAYER_PROXIMITY_DISTANCE = 10.0f;
    /// <summary>
    /// Added to Game.GameTime when tilting up; step 4 of OnTick lowers the deflector once game time
    /// reaches that sum.
    /// </summary>
    private const int AUTO_RESET_TIME_MS = 7000; // 7 seconds

    // Cleanup distance (when we should remove the deflector if we're too far away).
    private const float CLEANUP_DISTANCE = 100f;

    // Set/store the model name here for consistency.
    private const string MODEL_NAME = "deflector";

    // ------------------------------------------------------------
    //  CONSTRUCTOR
    // ------------------------------------------------------------

    public CarriersDeflectors()
    {
        Tick += OnTick;
        // Milliseconds between ticks; GetAnimationStep reads this same value, so changing it
        // changes the animation step per tick as well as the tick rate.
        Interval = 30;
        Aborted += OnScriptAborted;

        // Initialize deflectors with old carrier coordinates
        deflectors.Add(new Deflector
        {
            SpawnPosition = new Vector3(3043.82f, -4601.15f, 10.2314f),
            SpawnHeading  = 14.5092f
        });
        deflectors.Add(new Deflector
        {
            SpawnPosition = new Vector3(3030.31f, -4604.68f, 10.2314f),
            SpawnHeading  = 14.6515f
        });
        deflectors.Add(new Deflector
        {
            SpawnPosition = new Vector3(-3248.73f, 3813.37f, 10.2314f),
            SpawnHeading  = 177.676f
        });
        deflectors.Add(new Deflector
        {
            SpawnPosition = new Vector3(-3234.3f, 3812.72f, 10.2314f),
            SpawnHeading  = 177.299f
        });
    }

    /// <summary>
    /// Deletes only props that still exist; entries already removed for distance hold null.
    /// </summary>
    private void OnScriptAborted(object sender, EventArgs e)
    {
        foreach (var deflector in deflectors)
        {
            if (deflector.Prop != null && deflector.Prop.Exists())
                deflector.Prop.Delete();
        }
    }

    // ------------------------------------------------------------
    //  MAIN LOOP
    // ------------------------------------------------------------

    private void OnTick(object sender, EventArgs e)
    {
        Vector3 playerPosition = Game.Player.Character.Position;

        // 1) Spawn missing deflectors, or delete them if too far
        foreach (var deflector in deflectors)
        {
            // A null or vanished prop is respawned only while the player is inside the cleanup
            // radius, so out-of-range entries stay empty.
            if (deflector.Prop == null || !deflector.Prop.Exists())
            {
                if (playerPosition.DistanceTo(deflector.SpawnPosition) <= CLEANUP_DISTANCE)
                {
                    SpawnDeflector(deflector);
                }
            }
            else
            {
                // If we've moved too far away, delete to save resources
                if (playerPosition.DistanceTo(deflector.Prop.Position) > CLEANUP_DISTANCE)
                {
                    // Clearing the reference lets the next in-range tick spawn a fresh prop, which
                    // also re-records its original pose; flags such as IsTilted stay on the entry.
                    deflector.Prop.Delete();
                    deflector.Prop = null;
                }
            }
        }

        // 2) Animate any deflectors in motion
        foreach (var deflector in deflectors)
        {
            // Runs before the nearest search, so a deflector that finishes its animation this tick
            // can be toggled in the same tick.
            if (deflector.IsAnimating)
            {
                AnimateDeflector(deflector);
            }
        }

        // 3) Find the nearest valid deflector and toggle if the control is pressed
        Deflector nearestDeflector = null;
        float nearestDistance = float.MaxValue;

        foreach (var deflector in deflectors)
        {
            // Skip if doesn't exist or is animating (cannot toggle while animating)
            if (deflector.Prop == null || !deflector.Prop.Exists() || deflector.IsAnimating)
                continue;

            // Distance to player
            float distance = playerPosition.DistanceTo(deflector.Prop.Position);

            // The strict comparison keeps the earlier list entry when two deflectors are at
            // exactly the same distance.
            if (distance <= PLAYER_PROXIMITY_DISTANCE && distance < nearestDistance)
            {
                nearestDistance = distance;
                nearestDeflector = deflector;
            }
        }

        // If the control is pressed and we have a nearest deflector, toggle its state
        if (nearestDeflector != null && Game.IsControlJustPressed(GTA.Control.ScriptPadRight))
        {
            // This also arms or clears the auto-reset time, as ToggleDeflector shows.
            ToggleDeflector(nearestDeflector);
        }

        // 4) Auto-reset deflectors if time has elapsed
        foreach (var deflector in deflectors)
        {
            // An AutoResetTime of 0 means no pending reset. Example: tilted at GameTime 20000
            // gives 27000, so from that tick on the deflector is sent back down. TiltDeflectorDown
            // does nothing if the prop is gone, yet the flags are still cleared here.
            if (deflector.IsTilted && deflector.AutoResetTime > 0 &&
                Game.GameTime >= deflector.AutoResetTime)
            {
                TiltDeflectorDown(deflector);
                deflector.IsTilted = false;
                deflector.AutoResetTime = 0; // Reset the watchdog
            }
        }
    }

    // ------------------------------------------------------------
    //  TOGGLE, TILT, ANIMATION
    // ------------------------------------------------------------

    private void ToggleDeflector(Deflector deflector)
    {
        // Same guard as the caller's filter, so a toggle never replaces an animation partway
        // through.
        if (deflector.IsAnimating) return;

        if (!deflector.IsTilted)
        {
            // Tilt up
            TiltDeflectorUp(deflector);
            deflector.IsTilted = true;
            // A reset time exists only for the tilted state; tilting down clears it with 0.
            deflector.AutoResetTime = Game.GameTime + AUTO_RESET_TIME_MS;
        }
        else
        {
            // Tilt down
            TiltDeflectorDown(deflector);
            deflector.IsTilted = false;
            deflector.AutoResetTime = 0;
        }
    }

    /// <summary>
    /// Builds an animation from the current pose to one pitched by TILT_ANGLE and raised by
    /// POSITION_OFFSET, for example X rotation 0 becomes -45 and Z rises by 0.5. Nothing moves
    /// here; AnimateDeflector applies it over the following ticks.
    /// </summary>
    private void TiltDeflectorUp(Deflector deflector)
    {
        var prop = deflector.Prop;
        if (prop == null || !prop.Exists()) return;

        // Setup animation
        deflector.CurrentAnimation = new PropTransform
        {
            StartRot = prop.Rotation,
            EndRot   = new Vector3(prop.Rotation.X - TILT_ANGLE, prop.Rotation.Y, prop.Rotation.Z),
            StartPos = prop.Position,
            EndPos   = prop.Position + new Vector3(0, 0, POSITION_OFFSET)
        };
        deflector.IsAnimating = true;
        deflector.AnimationProgress = 0f;
    }

    /// <summary>
    /// Targets the OriginalRotation and OriginalPosition captured at spawn, so the prop returns to
    /// its spawn pose whatever pose it starts from; starting at the current pose keeps the motion
    /// continuous.
    /// </summary>
    private void TiltDeflectorDown(Deflector deflector)
    {
        var prop = deflector.Prop;
        if (prop == null || !prop.Exists()) return;

        // Setup animation back to original
        deflector.CurrentAnimation = new PropTransform
        {
            StartRot = prop.Rotation,
            EndRot   = deflector.OriginalRotation,
            StartPos = prop.Position,
            EndPos   = deflector.OriginalPosition
        };
        deflector.IsAnimating = true;
        deflector.AnimationProgress = 0f;
    }

    /// <summary>
    /// Progress grows by the nominal tick length, not measured frame time, then is divided by
    /// ANIMATION_DURATION and clamped to 1. Example: after 25 ticks progress is 0.75 s, t is 0.5
    /// and the eased value is 0.5, so the prop is halfway. If the prop is gone, progress still
    /// advances and the animation ends without moving anything.
    /// </summary>
    private void AnimateDeflector(Deflector deflector)
    {
        deflector.AnimationProgress += GetAnimationStep();
        float t = Math.Min(deflector.AnimationProgress / ANIMATION_DURATION, 1.0f);
        float easedT = EaseInOut(t);

        if (deflector.Prop != null && deflector.Prop.Exists())
        {
            deflector.Prop.Rotation = Lerp(deflector.CurrentAnimation.StartRot, deflector.CurrentAnimation.EndRot, easedT);
            deflector.Prop.Position = Lerp(deflector.CurrentAnimation.StartPos, deflector.CurrentAnimation.EndPos, easedT);
        }

        // Animation completed
        if (t >= 1.0f)
        {
            // Clearing IsAnimating makes the deflector eligible for toggling again.
            deflector.IsAnimating = false;
            deflector.AnimationProgress = 0f;
        }
    }

    // ------------------------------------------------------------
    //  SPAWN DEFLECTOR
    // ------------------------------------------------------------

    private void SpawnDeflector(Deflector deflector)
    {
        // The loading loop below yields with Script.Wait inside the tick, so this script stalls
        // for up to about five seconds while the model loads.
        Model model = new Model(MODEL_NAME);

        // On this or any later failure the method returns with Prop still null, so the next tick
        // within range tries again and posts the notification again.
        if (!model.IsInCdImage || !model.IsValid)
        {
            ShowNotification($"Invalid model: {MODEL_NAME}");
            return;
        }

        // Rudimentary wait + load
        model.Request(5000);
        int startTime = Game.GameTime;
        while (!model.IsLoaded && (Game.GameTime - startTime) < 5000)
        {
            Script.Wait(50);
        }

        if (!model.IsLoaded)
        {
            ShowNotification("Model load failed.");
            return;
        }

        Prop prop = World.CreateProp(model, deflector.SpawnPosition, true, false);
        if (prop == null || !prop.Exists())
        {
            ShowNotification("Failed to create prop.");
            return;
        }

        prop.Heading = deflector.SpawnHeading;
        // Freezing keeps physics from moving the prop; the animation still positions it by setting
        // Position and Rotation directly.
        Function.Call(Hash.FREEZE_ENTITY_POSITION, prop.Handle, true);
        prop.IsInvincible   = true;

        deflector.Prop = prop;
        // Captured after the heading is applied, so tilting down restores this heading along with
        // the spawn position.
        deflector.OriginalPosition = prop.Position;
        deflector.OriginalRotation = prop.Rotation;

        model.MarkAsNoLongerNeeded();
    }

    // ------------------------------------------------------------
    //  HELPERS
    // ------------------------------------------------------------

    private float EaseInOut(float t)
    {
        // Quadratic ease-in-out over 0..1: t 0.25 gives 0.125, t 0.5 gives 0.5 and t 0.75 gives
        // 0.875, with both halves meeting at 0.5.
        return t < 0.5f ? (2 * t * t) : (-1 + (4 - 2 * t) * t);
    }

    private float GetAnimationStep()
    {
        // The 30 ms interval gives 0.03 s per tick.
        return Interval / 1000f; // Seconds per tick
    }

    private Vector3 Lerp(Vector3 from, Vector3 to, float t)
    {
        // Plain linear blend per axis; rotation angles are blended the same way, without wrapping.
        return new Vector3(
            from.X + ((to.X - from.X) * t),
            from.Y + ((to.Y - from.Y) * t),
            from.Z + ((to.Z - from.Z) * t)
        );
    }

    private void ShowNotification(string message)
    {
        GTA.UI.Notification.PostTicker(message, false, true);
    }

    // ------------------------------------------------------------
    //  INNER CLASS: Deflector
    // ------------------------------------------------------------

    private class Deflector
    {
        /// <summary>
        /// Null while the deflector is out of range or failed to spawn.
        /// </summary>
        public Prop Prop { get; set; }

        // Store spawn coords/heading for clarity & easy editing
        public Vector3 SpawnPosition { get; set; }
        public float   SpawnHeading  { get; set; }

        // Original horizontal state position and rotation
        public Vector3 OriginalPosition { get; set; }
        /// <summary>
        /// Pose recorded at spawn and used as the target of every tilt down.
        /// </summary>
        public Vector3 OriginalRotation { get; set; }

        /// <summary>
        /// True from a tilt up until a tilt down or auto reset; it is set when an animation starts,
        /// not when it ends.
        /// </summary>
        public bool IsTilted  { get; set; }
        public bool IsAnimating { get; set; }
        /// <summary>
        /// Seconds of animation elapsed, reset to 0 when an animation starts or finishes.
        /// </summary>
        public float AnimationProgress { get; set; }

        // Animation data
        public PropTransform CurrentAnimation { get; set; }

        // Single time at which to reset if not toggled back
        public int AutoResetTime { get; set; }
    }

    // ------------------------------------------------------------
    //  STRUCT: PropTransform
    // ------------------------------------------------------------

    private struct PropTransform
    {
        /// <summary>
        /// Start values are the pose when the tilt began; AnimateDeflector blends from them to the
        /// end values.
        /// </summary>
        public Vector3 StartRot;
        public Vector3 EndRot;
        public Vector3 StartPos;
        public Vector3 EndPos;
    }
}
