// Stand-in for the game's script host API, which can't run here: scripts, the game clock, the
// player and the controls. Frames are run by StandIn.Host.
using System;
using StandIn;

namespace GTA
{
    /// <summary>
    /// Base of every script. Creating one registers it with the host, which raises Tick each frame
    /// once Interval has passed and Aborted when it unloads the script.
    /// </summary>
    public abstract class Script
    {
        private int nextTickTime;
        private bool isInTick;
        private bool isAborted;

        protected Script()
        {
            Host.Register(this);
        }

        public event EventHandler Tick;
        public event EventHandler Aborted;

        /// <summary>
        /// Milliseconds of game time between ticks; 0 ticks every frame.
        /// </summary>
        public int Interval { get; set; }

        /// <summary>
        /// Pauses the calling script: runs frames until ms of game time has passed, at least one,
        /// ticking every script that is not itself inside its Tick.
        /// </summary>
        public static void Wait(int ms)
        {
            Host.Run(ms);
        }

        /// <summary>
        /// Raises Aborted once; the script gets no more ticks.
        /// </summary>
        public void Abort()
        {
            if (isAborted)
            {
                return;
            }
            isAborted = true;
            Aborted?.Invoke(this, EventArgs.Empty);
        }

        internal void RaiseTick()
        {
            if (isAborted || isInTick || Game.GameTime < nextTickTime)
            {
                return;
            }
            nextTickTime = Game.GameTime + Interval;
            isInTick = true;
            try
            {
                Tick?.Invoke(this, EventArgs.Empty);
            }
            finally
            {
                isInTick = false;
            }
        }
    }

    /// <summary>
    /// The game's clock, its player and its controls.
    /// </summary>
    public static class Game
    {
        public static Player Player { get; internal set; }

        /// <summary>
        /// Seconds that the last frame took.
        /// </summary>
        public static float LastFrameTime { get; internal set; }

        /// <summary>
        /// Milliseconds of game time since the world was reset.
        /// </summary>
        public static int GameTime { get; internal set; }

        /// <summary>
        /// True during the one frame for which the control was pressed.
        /// </summary>
        public static bool IsControlJustPressed(Control control)
        {
            return Host.JustPressed.Contains(control);
        }
    }

    public sealed class Player
    {
        internal Player(Ped character)
        {
            Character = character;
        }

        public Ped Character { get; }
    }

    public enum Control
    {
        PhoneRight,
        PhoneLeft,
        Context,
        ScriptPadRight
    }
}
