/*
 * Launches jets on demand. Near a floating marker the player presses the context control, and a
 * random military jet with a pilot is spawned at a fixed deck point and ordered to taxi to a
 * take-off point. Once the jet reaches that point, the pilot is given a climb-out flight task. The
 * latest jet and pilot are kept in fields so the tick can watch for arrival, and the isClimbing
 * flag makes the climb order fire once per jet. Spawning a new jet hands the previous pair back to
 * the game. Status messages go to the notification feed, and the prompt is shown as help text.
 */
using System;
using System.Drawing;
using GTA;
using GTA.Math;
using GTA.Native;

public class CarriersCustomTakeoff : Script
{
    private const float MarkerRadius = 5.0f;
    private Vector3 markerPosition = new Vector3(3090.46f, -4723.01f, 27.28f);
    private Vector3 aircraftSpawnPosition = new Vector3(3097.59f, -4805.81f, 15.26f);
    private Vector3 taxiTarget = new Vector3(3008.07f, -4613.92f, 15.26f);
    /// <summary>
    /// Holds the most recently spawned jet and its pilot; both must still exist for the climb check
    /// to run.
    /// </summary>
    private Vehicle lastAircraft;
    private Ped lastPilot;
    private Random rng = new Random();
    private State currentState = State.None;
    private enum State { None }
    private VehicleHash[] jetModels = new VehicleHash[]
    {
        VehicleHash.Lazer,
        VehicleHash.Hydra,
        VehicleHash.Besra
    };
    /// <summary>
    /// Set once the climb task is issued so it is not sent again on every tick; it is cleared for
    /// each new jet.
    /// </summary>
    private bool isClimbing = false;

    public CarriersCustomTakeoff()
    {
        Tick += OnTick;
    }

    private void OnTick(object sender, EventArgs e)
    {
        Vector3 playerPos = Game.Player.Character.Position;
        // World.GetDistance measures in 3D, so height relative to the marker counts toward the
        // 5-unit radius.
        float distanceToMarker = World.GetDistance(playerPos, markerPosition);

        // The marker is drawn only within 100 units: red outside the 5-unit radius and green
        // inside it.
        if (distanceToMarker < 100.0f)
        {
            Color markerColor = distanceToMarker < MarkerRadius ? Color.Green : Color.Red;
            World.DrawMarker(MarkerType.PlaneModel, markerPosition, Vector3.Zero, Vector3.Zero, new Vector3(1.0f, 1.0f, 1.0f), markerColor);
        }

        if (distanceToMarker < MarkerRadius)
        {
            ShowHelpText("Press ~INPUT_CONTEXT~ to deploy jet");
        }

        if (lastAircraft != null && lastPilot != null && lastAircraft.Exists() && lastPilot.Exists())
        {
            float distanceToTarget = lastAircraft.Position.DistanceTo(taxiTarget);
            // Arrival means the jet is within 10 units of the taxi target.
            if (distanceToTarget < 10.0f && !isClimbing)
            {
                float forwardDistance = 50.0f;
                float climbAngle = 20.0f;
                // The climb height is forwardDistance × tan(20°), so 50 × 0.364 ≈ 18.2 units; the
                // goal lies 50 units along the jet's nose from the taxi target and about 18.2
                // units above it.
                float climbHeight = (float)(forwardDistance * Math.Tan(climbAngle * Math.PI / 180.0));

                Vector3 forward = lastAircraft.ForwardVector;
                Vector3 climbTarget = taxiTarget + (forward * forwardDistance);
                climbTarget.Z += climbHeight;
                
                // No target vehicle or ped; mission 4 flies to the point at 100, reached within 10,
                // at any heading, cruising at the point's height and at least climbHeight up.
                Function.Call(
                    Hash.TASK_PLANE_MISSION,
                    lastPilot.Handle,
                    lastAircraft.Handle,
                    0,
                    0,
                    climbTarget.X,
                    climbTarget.Y,
                    climbTarget.Z,
                    4,
                    100.0f,
                    10.0f,
                    -1.0f,
                    (int)climbTarget.Z,
                    (int)climbHeight,
                    false
                );

                DisplayMessage("Jet pulling up and climbing!");
                isClimbing = true;
            }
        }

        // Each press while inside the radius spawns one more jet.
        if (currentState == State.None && distanceToMarker < MarkerRadius && IsControlJustPressed(0, GTA.Control.Context))
        {
            SpawnAircraftWithPilot();
        }
    }

    private void SpawnAircraftWithPilot()
    {
        try
        {
            // rng.Next(3) returns 0 to 2, so each of the three models is equally likely.
            VehicleHash jetModel = jetModels[rng.Next(jetModels.Length)];
            Vehicle aircraft = World.CreateVehicle(jetModel, aircraftSpawnPosition);
            if (aircraft == null)
            {
                DisplayMessage("Failed to spawn aircraft.");
                return;
            }

            Ped pilot = World.CreatePed(PedHash.Pilot01SMY, aircraftSpawnPosition);
            // If the pilot cannot be created, the jet is deleted so that no empty aircraft is left
            // behind.
            if (pilot == null)
            {
                DisplayMessage("Failed to spawn pilot.");
                aircraft.Delete();
                return;
            }

            pilot.SetIntoVehicle(aircraft, VehicleSeat.Driver);
            aircraft.Heading = 20.0f;
            
            Function.Call(Hash.SET_VEHICLE_ON_GROUND_PROPERLY, aircraft.Handle, true, true, false);
            aircraft.IsInvincible = true;
            // The pilot is told to drive the jet to the taxi target at speed 100; arrival is
            // checked separately each tick in OnTick.
            Function.Call(
                Hash.TASK_VEHICLE_DRIVE_TO_COORD,
                pilot.Handle,
                aircraft.Handle,
                taxiTarget.X,
                taxiTarget.Y,
                taxiTarget.Z,
                100.0f,
                1,
                aircraft.Model.Hash,
                524852,
                10.0f,
                10.0f
            );

            DisplayMessage($"{jetModel} spawned and taxiing!");
            // The jet before this one is handed back to the game, which may clean it up.
            lastAircraft?.MarkAsNoLongerNeeded();
            lastPilot?.MarkAsNoLongerNeeded();
            // The new pair becomes the tracked one, and isClimbing is cleared so the climb order
            // fires again for this jet.
            lastAircraft = aircraft;
            lastPilot = pilot;
            isClimbing = false;
            currentState = State.None;
        }
        catch (Exception ex)
        {
            // Any exception is reported in the feed and not rethrown.
            DisplayMessage($"Error spawning aircraft and pilot: {ex.Message}");
            currentState = State.None;
        }
    }

    private bool IsControlJustPressed(int controlGroup, GTA.Control control)
    {
        // Reads the control through the native call, using control group 0.
        return Function.Call<bool>(Hash.IS_CONTROL_JUST_PRESSED, controlGroup, (int)control);
    }

    private void DisplayMessage(string message)
    {
        // Builds a feed ticker from one STRING text component that holds the message.
        Function.Call(Hash.BEGIN_TEXT_COMMAND_THEFEED_POST, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, message);
        Function.Call(Hash.END_TEXT_COMMAND_THEFEED_POST_TICKER, false, false);
    }

    private void ShowHelpText(string text)
    {
        // Called on every tick while the player is inside the radius, so the prompt is refreshed
        // each frame.
        Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
        Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
        Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, false, true, -1);
    }
}
