// Stand-in for the game's script host API, which can't run here: props, peds and vehicles in the
// host's world, with the flags, sounds, tasks and seats that the scripts set on them.
using System;
using GTA.Math;
using StandIn;

namespace GTA
{
    /// <summary>
    /// Something placed in the world. It exists from its creation until Delete().
    /// </summary>
    public abstract class Entity
    {
        private bool isDeleted;

        internal Entity(Model model, Vector3 position)
        {
            Handle = Host.NewHandle(this);
            Model = model;
            Position = position;
            IsCollisionEnabled = true;
        }

        public int Handle { get; }
        public Model Model { get; }
        public Vector3 Position { get; set; }

        /// <summary>
        /// Euler angles in degrees; Z is the heading.
        /// </summary>
        public Vector3 Rotation { get; set; }

        public float Heading
        {
            get { return Rotation.Z; }
            set { Rotation = new Vector3(Rotation.X, Rotation.Y, value); }
        }

        /// <summary>
        /// The unit vector along the heading: heading 0 faces +Y, 90 faces -X.
        /// </summary>
        public Vector3 ForwardVector
        {
            get
            {
                double radians = Heading * System.Math.PI / 180.0;
                return new Vector3((float)-System.Math.Sin(radians), (float)System.Math.Cos(radians), 0f);
            }
        }

        public bool IsInvincible { get; set; }
        public bool IsCollisionEnabled { get; set; }
        public bool IsPositionFrozen { get; internal set; }
        public bool IsDynamic { get; internal set; }

        /// <summary>
        /// The point that the entity's task takes it to, at TaskSpeed units per second; null when
        /// it has no movement task.
        /// </summary>
        public Vector3? TaskTarget { get; private set; }
        public float TaskSpeed { get; private set; }
        private float taskStopRange;

        /// <summary>
        /// The animation it plays, as "dictionary/name"; null when none.
        /// </summary>
        public string Animation { get; private set; }

        public bool Exists()
        {
            return !isDeleted;
        }

        public void Delete()
        {
            isDeleted = true;
            Host.Remove(this);
        }

        /// <summary>
        /// Hands the entity back to the world. The stand-in world never cleans up on its own, so it
        /// stays until it is deleted.
        /// </summary>
        public void MarkAsNoLongerNeeded()
        {
        }

        internal void SetTask(Vector3 target, float speed, float stopRange = 0f)
        {
            TaskTarget = target;
            TaskSpeed = speed;
            taskStopRange = stopRange;
            Animation = null;
        }

        internal void PlayAnimation(string dictionary, string name)
        {
            TaskTarget = null;
            Animation = dictionary + "/" + name;
        }

        /// <summary>
        /// One frame of the movement task: straight toward the target, stopping on it, or where it
        /// is first found within the task's stop range.
        /// </summary>
        internal void MoveOneFrame()
        {
            if (TaskTarget == null)
            {
                return;
            }
            Vector3 toTarget = TaskTarget.Value - Position;
            if (toTarget.Length() <= taskStopRange)
            {
                TaskTarget = null;
                return;
            }
            float step = TaskSpeed * Game.LastFrameTime;
            if (toTarget.Length() <= step)
            {
                Position = TaskTarget.Value;
                TaskTarget = null;
            }
            else
            {
                Position += toTarget.Normalized * step;
            }
        }
    }

    public sealed class Prop : Entity
    {
        internal Prop(Model model, Vector3 position) : base(model, position)
        {
        }
    }

    public sealed class Vehicle : Entity
    {
        internal Vehicle(Model model, Vector3 position) : base(model, position)
        {
        }
    }

    public sealed class Ped : Entity
    {
        internal Ped(Model model, Vector3 position) : base(model, position)
        {
            Task = new TaskInvoker(this);
        }

        public TaskInvoker Task { get; }

        /// <summary>
        /// The vehicle that the ped sits in, and moves with; null when on foot.
        /// </summary>
        public Vehicle CurrentVehicle { get; private set; }
        public VehicleSeat Seat { get; private set; }

        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            CurrentVehicle = vehicle;
            Seat = seat;
            Position = vehicle.Position;
        }
    }

    /// <summary>
    /// The tasks that a ped can be given.
    /// </summary>
    public sealed class TaskInvoker
    {
        /// <summary>
        /// Metres per second at a move blend ratio of 1.
        /// </summary>
        private const float WalkSpeed = 1.5f;
        private readonly Ped ped;

        internal TaskInvoker(Ped ped)
        {
            this.ped = ped;
        }

        /// <summary>
        /// Walks straight to the position. The stand-in has no navigation mesh, so it needs no
        /// timeout, and it walks all the way rather than stopping within stopRange.
        /// </summary>
        public void FollowNavMeshTo(Vector3 position, PedMoveBlendRatio moveBlendRatio, int timeoutMs, float stopRange)
        {
            ped.SetTask(position, WalkSpeed * moveBlendRatio.Value);
        }
    }

    public struct PedMoveBlendRatio
    {
        private PedMoveBlendRatio(float value)
        {
            Value = value;
        }

        public float Value { get; }

        public static PedMoveBlendRatio Walk
        {
            get { return new PedMoveBlendRatio(1f); }
        }
    }

    public enum VehicleSeat
    {
        Driver
    }
}
