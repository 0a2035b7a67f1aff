// Stand-in for the game's script host, which can't run here: the host's side of the world. It
// creates the scripts, runs frames, presses controls and keeps everything that the API's members
// read and change. The example host and the tests drive it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GTA;
using GTA.Math;

namespace StandIn
{
    /// <summary>
    /// The host's side: the one world that the API's members work on, and the frames that run it.
    /// </summary>
    public static class Host
    {
        /// <summary>
        /// Game time that one frame takes, in milliseconds.
        /// </summary>
        public const int FrameMs = 33;

        private static readonly List<Script> scripts = new List<Script>();
        private static readonly Dictionary<int, Entity> entitiesByHandle = new Dictionary<int, Entity>();
        private static HashSet<Control> pressed = new HashSet<Control>();

        /// <summary>
        /// Scripts still to tick in the frame that is running; null between frames.
        /// </summary>
        private static Queue<Script> untickedThisFrame;
        private static string previousHelpText;

        static Host()
        {
            Reset();
        }

        public static IReadOnlyList<Script> Scripts
        {
            get { return scripts; }
        }

        /// <summary>
        /// Props, peds and vehicles that exist, in the order they were created; not the player.
        /// </summary>
        public static readonly List<Entity> Entities = new List<Entity>();
        public static readonly List<Blip> Blips = new List<Blip>();
        public static readonly HashSet<string> Ipls = new HashSet<string>();
        public static readonly HashSet<string> AudioBanks = new HashSet<string>();

        /// <summary>
        /// Playing sounds by id: the entity each plays on, and its name.
        /// </summary>
        public static readonly Dictionary<int, Tuple<Entity, string>> Sounds = new Dictionary<int, Tuple<Entity, string>>();

        /// <summary>
        /// Sound ids handed out and not yet released.
        /// </summary>
        public static readonly HashSet<int> SoundIds = new HashSet<int>();

        /// <summary>
        /// Markers and help text of the last frame.
        /// </summary>
        public static readonly List<Marker> Markers = new List<Marker>();
        public static string HelpText { get; private set; }

        /// <summary>
        /// Every subtitle, feed post and help text as it appeared, as "kind: text".
        /// </summary>
        public static readonly List<string> Shown = new List<string>();

        /// <summary>
        /// Gets each line of Shown, with the game time, as it appears.
        /// </summary>
        public static Action<string> Output;

        internal static HashSet<Control> JustPressed { get; private set; }
        internal static readonly Dictionary<int, string> ModelNames = new Dictionary<int, string>();
        internal static readonly HashSet<int> MissingModels = new HashSet<int>();
        internal static readonly HashSet<int> RequestedModels = new HashSet<int>();
        internal static readonly HashSet<int> LoadedModels = new HashSet<int>();
        internal static readonly HashSet<string> RequestedAnimDicts = new HashSet<string>();
        internal static readonly HashSet<string> LoadedAnimDicts = new HashSet<string>();

        /// <summary>
        /// Empties the world and puts the player's ped at the origin, at game time 0.
        /// </summary>
        public static void Reset()
        {
            scripts.Clear();
            entitiesByHandle.Clear();
            pressed.Clear();
            untickedThisFrame = null;
            previousHelpText = null;
            Entities.Clear();
            Blips.Clear();
            Ipls.Clear();
            AudioBanks.Clear();
            Sounds.Clear();
            SoundIds.Clear();
            Markers.Clear();
            HelpText = null;
            Shown.Clear();
            JustPressed = new HashSet<Control>();
            ModelNames.Clear();
            MissingModels.Clear();
            RequestedModels.Clear();
            LoadedModels.Clear();
            RequestedAnimDicts.Clear();
            LoadedAnimDicts.Clear();
            Game.GameTime = 0;
            Game.LastFrameTime = 0f;
            Game.Player = new Player(new Ped(new Model("player"), Vector3.Zero));
        }

        /// <summary>
        /// Creates every Script class in the assembly, as the game's host does when it loads it.
        /// </summary>
        public static void Start(Assembly assembly)
        {
            foreach (Type type in assembly.GetTypes())
            {
                if (type.IsSubclassOf(typeof(Script)) && !type.IsAbstract)
                {
                    Activator.CreateInstance(type);
                }
            }
        }

        /// <summary>
        /// Makes the control "just pressed" during the next frame.
        /// </summary>
        public static void Press(Control control)
        {
            pressed.Add(control);
        }

        /// <summary>
        /// Runs frames until ms of game time has passed, at least one. Called from a script's Tick,
        /// the other scripts first get their tick of the current frame, as in the game.
        /// </summary>
        public static void Run(int ms)
        {
            int startTime = Game.GameTime;
            FinishFrame();
            do
            {
                RunFrame();
            }
            while (Game.GameTime - startTime < ms);
        }

        public static void AbortAll()
        {
            foreach (Script script in scripts.ToArray())
            {
                script.Abort();
            }
        }

        /// <summary>
        /// Marks the model as not installed, so that it is no longer valid and can't be loaded or
        /// created, or, with isMissing false, as installed again.
        /// </summary>
        public static void MarkMissing(Model model, bool isMissing = true)
        {
            if (isMissing)
            {
                MissingModels.Add(model.Hash);
            }
            else
            {
                MissingModels.Remove(model.Hash);
            }
        }

        /// <summary>
        /// The name of a sound playing on the entity, or null.
        /// </summary>
        public static string SoundOn(Entity entity)
        {
            return Sounds.Values.Where(sound => sound.Item1 == entity).Select(sound => sound.Item2).FirstOrDefault();
        }

        internal static void Register(Script script)
        {
            scripts.Add(script);
        }

        internal static int NewHandle(Entity entity)
        {
            int handle = entitiesByHandle.Count + 1;
            entitiesByHandle.Add(handle, entity);
            return handle;
        }

        /// <summary>
        /// The entity with that handle, deleted or not.
        /// </summary>
        internal static Entity Entity(int handle)
        {
            return entitiesByHandle[handle];
        }

        internal static T Add<T>(T entity) where T : Entity
        {
            Entities.Add(entity);
            return entity;
        }

        internal static void Remove(Entity entity)
        {
            Entities.Remove(entity);
        }

        /// <summary>
        /// Hands out the lowest sound id not in use.
        /// </summary>
        internal static int NewSoundId()
        {
            int id = 0;
            while (!SoundIds.Add(id))
            {
                id++;
            }
            return id;
        }

        internal static void PlaySound(int id, string name, Entity entity)
        {
            Sounds[id] = Tuple.Create(entity, name);
        }

        internal static void Show(string kind, string text)
        {
            Shown.Add(kind + ": " + text);
            Output?.Invoke("[" + Game.GameTime + " ms] " + kind + ": " + text);
        }

        /// <summary>
        /// Shows the help text for this frame; it counts as appearing when the last frame showed
        /// another or none.
        /// </summary>
        internal static void ShowHelp(string text)
        {
            if (text != previousHelpText && text != HelpText)
            {
                Show("help", text);
            }
            HelpText = text;
        }

        /// <summary>
        /// One frame: the clock advances, what was requested is loaded, tasks move their entities,
        /// then each script whose Interval has passed gets Tick.
        /// </summary>
        private static void RunFrame()
        {
            Game.GameTime += FrameMs;
            Game.LastFrameTime = FrameMs / 1000f;
            JustPressed = pressed;
            pressed = new HashSet<Control>();
            previousHelpText = HelpText;
            HelpText = null;
            Markers.Clear();
            LoadedModels.UnionWith(RequestedModels);
            RequestedModels.Clear();
            LoadedAnimDicts.UnionWith(RequestedAnimDicts);
            RequestedAnimDicts.Clear();
            foreach (Entity entity in Entities)
            {
                entity.MoveOneFrame();
                Ped ped = entity as Ped;
                if (ped != null && ped.CurrentVehicle != null)
                {
                    ped.Position = ped.CurrentVehicle.Position;
                }
            }
            Queue<Script> enclosingFrame = untickedThisFrame;
            untickedThisFrame = new Queue<Script>(scripts);
            FinishFrame();
            untickedThisFrame = enclosingFrame;
        }

        private static void FinishFrame()
        {
            while (untickedThisFrame != null && untickedThisFrame.Count > 0)
            {
                untickedThisFrame.Dequeue().RaiseTick();
            }
        }
    }
}
