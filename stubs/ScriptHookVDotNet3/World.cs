// Stand-in for the game's script host API, which can't run here: creating things in the host's
// world, blips, markers and the text on screen.
using System.Drawing;
using GTA.Math;
using StandIn;

namespace GTA
{
    /// <summary>
    /// Creates things in the world. Each Create* returns null for a model that isn't valid.
    /// </summary>
    public static class World
    {
        public static Blip CreateBlip(Vector3 position)
        {
            Blip blip = new Blip(position);
            Host.Blips.Add(blip);
            return blip;
        }

        /// <summary>
        /// The stand-in has no ground, so placeOnGround leaves the prop where it is put.
        /// </summary>
        public static Prop CreateProp(Model model, Vector3 position, bool dynamic, bool placeOnGround)
        {
            return CreateProp(model, position, Vector3.Zero, dynamic, placeOnGround);
        }

        public static Prop CreateProp(Model model, Vector3 position, Vector3 rotation, bool dynamic, bool placeOnGround)
        {
            return model.IsValid ? Host.Add(new Prop(model, position) { Rotation = rotation, IsDynamic = dynamic }) : null;
        }

        public static Vehicle CreateVehicle(Model model, Vector3 position)
        {
            return model.IsValid ? Host.Add(new Vehicle(model, position)) : null;
        }

        public static Ped CreatePed(Model model, Vector3 position, float heading = 0f)
        {
            return model.IsValid ? Host.Add(new Ped(model, position) { Heading = heading }) : null;
        }

        public static float GetDistance(Vector3 a, Vector3 b)
        {
            return Vector3.Distance(a, b);
        }

        /// <summary>
        /// Draws the marker for this frame only.
        /// </summary>
        public static void DrawMarker(MarkerType type, Vector3 position, Vector3 direction, Vector3 rotation, Vector3 scale, Color color)
        {
            Host.Markers.Add(new Marker(type, position, color));
        }
    }

    /// <summary>
    /// A marker drawn in the last frame.
    /// </summary>
    public sealed class Marker
    {
        internal Marker(MarkerType type, Vector3 position, Color color)
        {
            Type = type;
            Position = position;
            Color = color;
        }

        public MarkerType Type { get; }
        public Vector3 Position { get; }
        public Color Color { get; }
    }

    /// <summary>
    /// A point on the map. It exists from its creation until Delete().
    /// </summary>
    public sealed class Blip
    {
        internal Blip(Vector3 position)
        {
            Position = position;
        }

        public Vector3 Position { get; }
        public BlipSprite Sprite { get; set; }
        public string Name { get; set; }
        public BlipColor Color { get; set; }
        public bool IsShortRange { get; set; }

        public bool Exists()
        {
            return Host.Blips.Contains(this);
        }

        public void Delete()
        {
            Host.Blips.Remove(this);
        }
    }

    public enum BlipSprite
    {
        NavalCarrier
    }

    public enum BlipColor
    {
        White
    }

    public enum MarkerType
    {
        PlaneModel
    }

    /// <summary>
    /// The text on screen: subtitles and the notification feed. A class rather than a namespace,
    /// so that the scripts' UI.Screen (under using GTA) and GTA.UI.Notification both resolve.
    /// </summary>
    public static class UI
    {
        public static class Screen
        {
            public static void ShowSubtitle(string message, int duration)
            {
                Host.Show("subtitle", message);
            }
        }

        public static class Notification
        {
            public static void PostTicker(string message, bool isImportant, bool cacheMessage)
            {
                Host.Show("feed", message);
            }
        }
    }
}
