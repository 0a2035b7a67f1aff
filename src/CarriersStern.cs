/*
 * Runs a movable lift platform on the carrier stern. Each tick, for every lift near the player, it
 * streams in the platform model, creates the prop at the upper stop and slides it between the
 * upper and lower stops at a fixed speed. The phone-right control sets the direction of every lift
 * within 15 units, and a lift is only created or moved while the player is within 25 units of it.
 * The nested class keeps each lift's prop, model, stops, direction and motor sound together, and
 * the outer script only sets direction and calls Tick and Cleanup. Aborting deletes the props and
 * stops their sounds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using GTA.Math;
using GTA.Native;

public class CarriersStern : Script
{
    /// <summary>
    /// The constructor adds one lift; the loops below work for any number.
    /// </summary>
    private List<Elevator> elevators = new List<Elevator>();

    public CarriersStern()
    {
        Tick += OnTick;
        Aborted += OnAborted;
        
        elevators.Add(new Elevator(new Vector3(3091.81f, -4815.5f, 5.34f), new Vector3(3091.81f, -4815.5f, -0.929f), 194.712f, "Cayo Carrier Stern Elevator"));
    }

    private void OnTick(object sender, EventArgs e)
    {
        Ped player = Game.Player.Character;
        
        // Set when any lift within 15 units is already heading down. A press then sends every lift
        // within 15 units up, otherwise down. So each press flips direction for a player standing
        // near the lift.
        bool isAnyElevatorMovingDown = false;
        foreach (Elevator el in elevators)
        {
            if (el.Exists() && el.IsWithinDistance(player.Position, 15.0f) && el.IsMovingDown)
            {
                isAnyElevatorMovingDown = true;
                break;
            }
        }

        if (Game.IsControlJustPressed(GTA.Control.PhoneRight))
        {
            foreach (Elevator el in elevators)
            {
                // Every lift in range gets the same direction, worked out once before the loop.
                if (el.Exists() && el.IsWithinDistance(player.Position, 15.0f))
                {
                    bool desiredDown = !isAnyElevatorMovingDown;
                    el.SetMovingDown(desiredDown);
                    UI.Screen.ShowSubtitle($"Moving {el.GetLabel()} Elevator {(desiredDown ? "Down" : "Up")}", 1000);
                }
            }
        }

        foreach (Elevator el in elevators)
        {
            // A lift beyond 25 units is not ticked, so it is neither created nor moved until the
            // player comes back.
            if (el.Exists() && el.IsWithinDistance(player.Position, 25.0f))
            {
                el.Tick();
            }
        }
    }

    private void OnAborted(object sender, EventArgs e)
    {
        foreach (Elevator el in elevators)
        {
            el.Cleanup();
        }
    }

    private class Elevator
    {
        private Prop elevatorProp;
        private Model propModel;
        private Vector3 upperPosition;
        private Vector3 lowerPosition;
        private float heading;
        /// <summary>
        /// Units per second; the 6.27-unit drop from 5.34 to -0.929 takes about 12.5 s.
        /// </summary>
        private float moveSpeed = 0.5f;
        private string label;
        private bool isMovingDown;
        private bool isSoundPlaying;
        /// <summary>
        /// -1 means no sound id is held.
        /// </summary>
        private int soundId = -1;
        private string soundName = "ELEVATOR_MOTOR";
        private string soundSet = "DLC_HEIST_FLEECA_SOUNDS";
        /// <summary>
        /// Set on the first request so Request is sent only once; Exists also reads it.
        /// </summary>
        private bool modelRequested = false;

        public Elevator(Vector3 upperPos, Vector3 lowerPos, float heading, string label)
        {
            upperPosition = upperPos;
            lowerPosition = lowerPos;
            this.heading = heading;
            this.label = label;
            propModel = new Model("elevator_stern");
        }

        public bool IsMovingDown
        {
            get { return isMovingDown; }
        }

        public void SetMovingDown(bool movingDown)
        {
            isMovingDown = movingDown;
        }

        public string GetLabel()
        {
            return label;
        }

        public bool Exists()
        {
            // True while the prop exists, before the model has ever been requested, or once the
            // model has loaded; between request and load with no prop it is false, so the outer
            // loops skip the lift until streaming finishes.
            return (elevatorProp != null && elevatorProp.Exists()) || !modelRequested || propModel.IsLoaded;
        }

        public bool IsWithinDistance(Vector3 position, float maxDistance)
        {
            // Before a prop exists, distance is measured from the upper stop, where the prop will
            // be created.
            Vector3 propPos = elevatorProp != null && elevatorProp.Exists() ? elevatorProp.Position : upperPosition;
            return Vector3.Distance(position, propPos) <= maxDistance;
        }

        public void Tick()
        {
            // Creation spans several ticks: the first requests the model, later ticks return until
            // it loads, the next tick creates the prop, and movement starts on the tick after
            // that.
            if (elevatorProp == null || !elevatorProp.Exists())
            {
                RequestAndCreateProp();
                return;
            }

            MoveElevator();
        }

        private void RequestAndCreateProp()
        {
            if (!propModel.IsLoaded)
            {
                if (!modelRequested)
                {
                    propModel.Request();
                    modelRequested = true;
                }
                return;
            }

            // New props are frozen at the upper stop with their heading applied, so a lift always
            // starts at the top; if isMovingDown is already set, it heads down on the next tick.
            elevatorProp = World.CreateProp(propModel, upperPosition, true, false);
            if (elevatorProp != null)
            {
                Function.Call(Hash.FREEZE_ENTITY_POSITION, elevatorProp.Handle, true);
                Function.Call(Hash.SET_ENTITY_COORDS_NO_OFFSET, elevatorProp.Handle, upperPosition.X, upperPosition.Y, upperPosition.Z, false, false, false);
                elevatorProp.Heading = heading;
                Function.Call(Hash.SET_ENTITY_COLLISION, elevatorProp.Handle, true, false);
                Function.Call(Hash.SET_ENTITY_DYNAMIC, elevatorProp.Handle, true);
            }
        }

        private void MoveElevator()
        {
            Vector3 targetPos = isMovingDown ? lowerPosition : upperPosition;
            Vector3 currentPos = elevatorProp.Position;
            float dist = Vector3.Distance(currentPos, targetPos);

            // A 0.01-unit tolerance decides arrival; the sound starts on the first moving tick and
            // stops on the first tick at rest.
            if (dist > 0.01f)
            {
                if (!isSoundPlaying)
                {
                    StartElevatorSound();
                }

                // The prop is unfrozen only for the position write and frozen again straight
                // after, so it stays fixed between ticks.
                Function.Call(Hash.FREEZE_ENTITY_POSITION, elevatorProp.Handle, false);

                Vector3 dir = Vector3.Normalize(targetPos - currentPos);
                float step = moveSpeed * Game.LastFrameTime;
                Vector3 movement = dir * step;

                // If a frame's step is longer than the remaining distance, the prop is placed on
                // the stop instead of passing it.
                Vector3 newPos = movement.Length() > dist ? targetPos : currentPos + movement;

                elevatorProp.Position = newPos;
                elevatorProp.Heading = heading;

                Function.Call(Hash.FREEZE_ENTITY_POSITION, elevatorProp.Handle, true);
            }
            else
            {
                if (isSoundPlaying)
                {
                    StopElevatorSound();
                }
                // At rest, the position and heading are rewritten and the prop is refrozen every
                // tick, which holds it at the stop.
                elevatorProp.Position = targetPos;
                elevatorProp.Heading = heading;
                Function.Call(Hash.FREEZE_ENTITY_POSITION, elevatorProp.Handle, true);
            }
        }

        private void StartElevatorSound()
        {
            if (elevatorProp == null || !elevatorProp.Exists()) return;
            Function.Call(Hash.REQUEST_SCRIPT_AUDIO_BANK, soundSet, false);
            // If no id is returned, nothing plays and isSoundPlaying stays false, so the next
            // moving tick tries again.
            soundId = Function.Call<int>(Hash.GET_SOUND_ID);
            if (soundId != -1)
            {
                Function.Call(Hash.PLAY_SOUND_FROM_ENTITY, soundId, soundName, elevatorProp.Handle, soundSet, true, 0);
                isSoundPlaying = true;
            }
        }

        private void StopElevatorSound()
        {
            // Stops and releases any held id and then marks none as held; the flag is cleared even
            // when no id was held.
            if (soundId != -1)
            {
                Function.Call(Hash.STOP_SOUND, soundId);
                Function.Call(Hash.RELEASE_SOUND_ID, soundId);
                soundId = -1;
            }
            isSoundPlaying = false;
        }

        public void Cleanup()
        {
            // Deletes the prop, releases the model if it is loaded and stops any motor sound that
            // is playing.
            if (elevatorProp != null && elevatorProp.Exists())
            {
                elevatorProp.Delete();
                elevatorProp = null;
            }
            if (propModel != null && propModel.IsLoaded)
            {
                propModel.MarkAsNoLongerNeeded();
            }
            if (isSoundPlaying)
            {
                StopElevatorSound();
            }
        }
    }
}
