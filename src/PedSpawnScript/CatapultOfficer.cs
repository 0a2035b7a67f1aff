/*
 * Plays a short scene with a deck officer. When idle, pressing phone-right within 30 units of a
 * fixed point spawns a ped there and plays a signalling animation for five seconds. The ped then
 * walks to a point offset from the spawn and is removed ten seconds later. currentState and
 * stateStartTime form a small timed state machine that the tick advances, and isScriptRunning
 * blocks new starts until CleanupPed returns everything to idle.
 */
using System;
using GTA;
using GTA.Math;
using GTA.Native;

namespace PedSpawnScript
{
    public class CatapultOfficer : Script
    {
        private const float TriggerDistance = 30.0f;
        /// <summary>
        /// True from the start of a sequence until CleanupPed runs; presses are ignored while it is
        /// set.
        /// </summary>
        private bool isScriptRunning = false;
        private Ped spawnedPed = null;
        private PedState currentState = PedState.Idle;
        /// <summary>
        /// Game.GameTime in milliseconds when the current state began; both durations are measured
        /// from it.
        /// </summary>
        private int stateStartTime = 0;
        private const int AnimDuration = 5000;
        private const int WalkDuration = 10000;
        private Vector3 spawnPos = new Vector3(3031.26f, -4581.78f, 15.26f);
        private Vector3 walkOffset = new Vector3(10.0f, 10.0f, 0.0f);
        private float spawnHeading = 192.87f;
        private string animDict = "missfam1_yachtbattleonyacht02_";
        private string animName = "onyacht_signalplayer_loop_f";

        private enum PedState
        {
            Idle,
            Animating,
            Walking
        }

        public CatapultOfficer()
        {
            Tick += OnTick;
        }

        /// <summary>
        /// Takes effect on the next sequence, because the names are read only when a sequence
        /// starts.
        /// </summary>
        public void SetAnimation(string newAnimDict, string newAnimName)
        {
            animDict = newAnimDict;
            animName = newAnimName;
        }

        private void OnTick(object sender, EventArgs e)
        {
            if (!isScriptRunning)
            {
                if (Game.Player.Character != null && Game.IsControlJustPressed(GTA.Control.PhoneRight) &&
                    Game.Player.Character.Position.DistanceTo(spawnPos) <= TriggerDistance)
                {
                    StartPedSequence();
                }
                return;
            }

            // Idle needs no case, because whenever a tick reaches this switch the state is
            // Animating or Walking.
            switch (currentState)
            {
                case PedState.Animating:
                    if (Game.GameTime - stateStartTime >= AnimDuration)
                    {
                        StartPedWalk();
                    }
                    break;
                case PedState.Walking:
                    if (Game.GameTime - stateStartTime >= WalkDuration)
                    {
                        CleanupPed();
                    }
                    break;
            }
        }

        private void StartPedSequence()
        {
            isScriptRunning = true;

            spawnedPed = World.CreatePed(new Model(-1313761614), spawnPos, spawnHeading);
            if (spawnedPed == null || !spawnedPed.Exists())
            {
                CleanupPed();
                return;
            }

            Function.Call(Hash.REQUEST_ANIM_DICT, animDict);
            // The dictionary gets the same 5000 ms budget as the animation, and if it is not
            // loaded in time the ped is removed and the script goes back to idle; Wait(0) yields
            // one frame per check.
            int timeout = Game.GameTime + AnimDuration;
            while (!Function.Call<bool>(Hash.HAS_ANIM_DICT_LOADED, animDict))
            {
                if (Game.GameTime > timeout)
                {
                    CleanupPed();
                    return;
                }
                Wait(0);
            }

            // The animation runs for AnimDuration, which matches how long the Animating state
            // lasts.
            Function.Call(Hash.TASK_PLAY_ANIM, spawnedPed, animDict, animName, 
                8.0f, -8.0f, AnimDuration, 0, 0.0f, 0, 0, 0);
            
            currentState = PedState.Animating;
            stateStartTime = Game.GameTime;
        }

        private void StartPedWalk()
        {
            if (spawnedPed != null && spawnedPed.Exists())
            {
                // walkOffset adds 10 on both X and Y, so the walk target lies on a diagonal about
                // 14.1 units from the spawn.
                Vector3 walkTo = spawnPos + walkOffset;
                spawnedPed.Task.FollowNavMeshTo(walkTo, PedMoveBlendRatio.Walk, -1, 0.25f);
                currentState = PedState.Walking;
                // The Walking state ends after 10 s whether or not the ped has arrived.
                stateStartTime = Game.GameTime;
            }
            else
            {
                CleanupPed();
            }
        }

        private void CleanupPed()
        {
            // The ped is deleted outright, and every field is reset even if the ped had already
            // gone.
            if (spawnedPed != null && spawnedPed.Exists())
            {
                spawnedPed.MarkAsNoLongerNeeded();
                spawnedPed.Delete();
            }
            spawnedPed = null;
            currentState = PedState.Idle;
            isScriptRunning = false;
        }
    }
}
