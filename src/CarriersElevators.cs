/*
 * Manages four elevator deck props on the two carriers, each moving between an upper and a lower
 * point. On a PhoneRight press, every elevator within 25 m is sent up if any of them has its down
 * direction set, otherwise all are sent down, with a subtitle for each. Elevators within 100 m
 * then get their own Tick, which requests the model, creates the prop once loaded, and steps the
 * deck toward its target while the player is within 25 m. Motor sound plays while a deck travels,
 * and aborting deletes props, releases loaded models and stops sounds.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using GTA;
using GTA.Native;
using GTA.Math;


public class CarriersElevators : Script
{
    private List<Elevator> elevators = new List<Elevator>();

    public CarriersElevators()
    {
        // Register the Tick event handler
        this.Tick += OnTick;

        // Register the Aborted event handler
        this.Aborted += OnAborted;

        // First carrier Zancudo Elevator A
        elevators.Add(new Elevator(
            new Vector3(-3199.99f, 4003.72f, 12.7613f),
            new Vector3(-3199.99f, 4003.72f, 3.6613f),
            176.578f,
            "Zancudo Carrier"));

        // First carrier Zancudo Elevator B
        elevators.Add(new Elevator(
            new Vector3(-3268.81f, 3867.64f, 12.8113f),
            new Vector3(-3268.81f, 3867.64f, 3.7113f),
            356.681f,
            "Zancudo Carrier"));

        // Second carrier Cayo Elevator A
        elevators.Add(new Elevator(
            new Vector3(3057.95f, -4796.56f, 12.8114f),
            new Vector3(3057.95f, -4796.56f, 3.7114f),
            14.8985f,
            "Cayo Carrier"));

        // Second carrier Cayo Elevator B
        elevators.Add(new Elevator(
            new Vector3(3080.46f, -4645.74f, 12.8214f),
            new Vector3(3080.46f, -4645.74f, 3.7214f),
            194.948f,
            "Cayo Carrier"));
    }

    private void OnTick(object sender, EventArgs e)
    {
        Ped player = Game.Player.Character;
        bool isAnyElevatorMovingDown = false;

        // Check whether any nearby elevator is moving down
        foreach (Elevator elevator in elevators)
        {
            // IsMovingDown is the chosen direction, not motion: it stays true after the deck
            // reaches the bottom, so a deck parked at its lower point counts here.
            if (elevator.Exists() && elevator.IsWithinDistance(player.Position, 25.0f) && elevator.IsMovingDown)
            {
                isAnyElevatorMovingDown = true;
                break;
            }
        }

        if (Game.IsControlJustPressed(GTA.Control.PhoneRight))
        {
            // Example: one nearby deck set to go down makes every nearby deck go up, even ones
            // already heading up.
            bool moveDown = !isAnyElevatorMovingDown;
            foreach (Elevator elevator in elevators)
            {
                if (elevator.Exists() && elevator.IsWithinDistance(player.Position, 25.0f))
                {
                    // Changing the flag is enough; MoveElevator picks the new target on its next
                    // call.
                    elevator.SetMovingDown(moveDown);
                    UI.Screen.ShowSubtitle("Moving " + elevator.GetLabel() + " Elevator " + (moveDown ? "Down" : "Up"), 1000);
                }
            }
        }

        foreach (Elevator elevator in elevators)
        {
            // Exists also passes before the model is first requested, which is how the first Tick
            // gets to request it.
            if (elevator.Exists() && elevator.IsWithinDistance(player.Position, 100.0f))
            {
                elevator.Tick(player.Position);
            }
        }
    }

    private void OnAborted(object sender, EventArgs e)
    {
        foreach (Elevator elevator in elevators)
        {
            elevator.Cleanup();
        }
    }

    private class Elevator
    {
        private GTA.Prop elevatorProp;
        private GTA.Model propModel;
        private Vector3 upperPosition;
        private Vector3 lowerPosition;
        private float heading;
        /// <summary>
        /// Metres per second of deck travel.
        /// </summary>
        private float moveSpeed = 0.5f;
        private bool isMovingDown;
        private bool isSoundPlaying;
        /// <summary>
        /// -1 means no sound id is held.
        /// </summary>
        private int soundId = -1;
        private string soundName = "ELEVATOR_MOTOR";
        private string soundSet = "DLC_HEIST_FLEECA_SOUNDS";
        private string label;
        /// <summary>
        /// Set on the first request and never cleared.
        /// </summary>
        private bool modelRequested = false;


        public Elevator(Vector3 upperPos, Vector3 lowerPos, float heading, string label)
        {
            this.upperPosition = upperPos;
            this.lowerPosition = lowerPos;
            this.heading = heading;
            this.label = label;
            this.propModel = new GTA.Model("elevator_deck");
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
            // True if the prop exists, if the model was never requested, or if it has loaded;
            // false only while a requested model is still loading and no prop exists. During that
            // time OnTick skips this elevator, and once the model loads the next Tick creates the
            // prop.
            return (elevatorProp != null && elevatorProp.Exists()) || !modelRequested || propModel.IsLoaded;
        }
    
        public bool IsWithinDistance(Vector3 position, float maxDistance)
        {
            // Before the prop exists, distance is measured from the upper point where it will be
            // created; afterwards from the deck wherever it is along its travel.
            Vector3 elevatorPosition = (elevatorProp != null && elevatorProp.Exists()) ? elevatorProp.Position : upperPosition;
            return Vector3.Distance(position, elevatorPosition) <= maxDistance;
        }


        /// <summary>
        /// Creation uses the 100 m check but movement only the 25 m one, so a deck left behind by
        /// the player halts mid-travel and resumes when the player returns.
        /// </summary>
        public void Tick(Vector3 playerPosition)
        {
            // Use a large distance threshold based on the length of the elevator shaft
            float loadPropDistanceThreshold = 100.0f; // 100 meters, adjust based on the shaft length

            if (elevatorProp == null || !elevatorProp.Exists())
            {
                if (IsWithinDistance(playerPosition, loadPropDistanceThreshold))
                {
                    // Takes at least two calls: the first requests the model, a later one creates
                    // the prop after it has loaded.
                    RequestAndCreateProp();
                }
            }

            if (elevatorProp != null && elevatorProp.Exists() && IsWithinDistance(playerPosition, 25.0f))
            {
                MoveElevator();
            }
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
            }
            else
            {
                // Create the prop when the model is loaded
                elevatorProp = GTA.World.CreateProp(propModel, upperPosition, true, false);
                // The deck is placed exactly at upperPosition, so a new or recreated deck starts
                // at the top whatever direction flag is set and then travels toward its target.
                if (elevatorProp != null)
                {
                    Function.Call(Hash.FREEZE_ENTITY_POSITION, elevatorProp.Handle, true);
                    Function.Call(Hash.SET_ENTITY_COORDS_NO_OFFSET, elevatorProp.Handle, upperPosition.X, upperPosition.Y, upperPosition.Z, false, false, false);
                    elevatorProp.Heading = heading;
                    Function.Call(Hash.SET_ENTITY_COLLISION, elevatorProp.Handle, true, false);
                    Function.Call(Hash.SET_ENTITY_DYNAMIC, elevatorProp.Handle, true);
                    // Do not mark the model as no longer needed here
                }
            }
        }

        
        private void MoveElevator()
        {
            // Read on every call, so a direction change mid-travel reverses from the current spot.
            Vector3 targetPosition = isMovingDown ? lowerPosition : upperPosition;

            Vector3 currentPosition = elevatorProp.Position;
            float distance = Vector3.Distance(currentPosition, targetPosition);

            // Within 1 cm the deck counts as arrived: the sound stops and the deck is snapped
            // exactly onto the target.
            if (distance > 0.01f)
            {
                if (!isSoundPlaying)
                {
                    StartElevatorSound();
                }

                // Unfrozen only for the position write and frozen again straight after, so the
                // deck stays frozen between frames.
                Function.Call(Hash.FREEZE_ENTITY_POSITION, elevatorProp.Handle, false);

                Vector3 moveDirection = (targetPosition - currentPosition).Normalized;
                // Speed times frame time. The shafts here span 9.1 m (Z 12.7613 down to 3.6613,
                // for example), so a full trip takes about 18.2 s, and at 60 fps each frame moves
                // about 0.0083 m.
                float moveDistance = moveSpeed * Game.LastFrameTime;
                Vector3 movement = moveDirection * moveDistance;
                // A step longer than the remaining distance lands on the target instead of
                // overshooting it.
                Vector3 newPosition = movement.Length() > distance ? targetPosition : currentPosition + movement;

                elevatorProp.Position = newPosition;
                elevatorProp.Heading = heading;

                Function.Call(Hash.FREEZE_ENTITY_POSITION, elevatorProp.Handle, true);
            }
            else
            {
                if (isSoundPlaying)
                {
                    StopElevatorSound();
                }

                elevatorProp.Position = targetPosition;
                elevatorProp.Heading = heading;
                Function.Call(Hash.FREEZE_ENTITY_POSITION, elevatorProp.Handle, true);
            }
        }

        private void StartElevatorSound()
        {
            if (elevatorProp == null || !elevatorProp.Exists())
                return;

            // The audio bank is requested on every attempt, including retries after an id of -1.
            Function.Call(Hash.REQUEST_SCRIPT_AUDIO_BANK, soundSet, false);
            // The sound is attached to the prop, so it follows the deck. An id of -1 (none free)
            // plays nothing and leaves isSoundPlaying false, which means the next frame tries again.
            soundId = Function.Call<int>(Hash.GET_SOUND_ID);

            if (soundId != -1)
            {
                Function.Call(Hash.PLAY_SOUND_FROM_ENTITY, soundId, soundName, elevatorProp.Handle, soundSet, true, 0);
                isSoundPlaying = true;
            }
        }

        /// <summary>
        /// Stops and releases the held id; the flag is cleared even when no id was held.
        /// </summary>
        private void StopElevatorSound()
        {
            if (soundId != -1)
            {
                Function.Call(Hash.STOP_SOUND, soundId);
                Function.Call(Hash.RELEASE_SOUND_ID, soundId);
                soundId = -1;
            }
            isSoundPlaying = false;
        }

        /// <summary>
        /// OnAborted calls this for every elevator; each step checks its own state, so elevators
        /// that never spawned pass through harmlessly.
        /// </summary>
        public void Cleanup()
        {
            if (elevatorProp != null && elevatorProp.Exists())
            {
                elevatorProp.Delete();
                elevatorProp = null;
            }
            if (propModel != null && propModel.IsLoaded)
            {
                // Releases the model that RequestAndCreateProp kept loaded.
                propModel.MarkAsNoLongerNeeded();
            }
            if (isSoundPlaying)
            {
                StopElevatorSound();
            }
        }
    }
}
