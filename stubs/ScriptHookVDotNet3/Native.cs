// Stand-in for the game's script host API, which can't run here: the native calls that the scripts
// make, each doing its work in the host's world.
using System;
using System.Text;
using GTA.Math;
using StandIn;

namespace GTA.Native
{
    /// <summary>
    /// The natives that the scripts call.
    /// </summary>
    public enum Hash
    {
        REQUEST_IPL,
        IS_IPL_ACTIVE,
        FREEZE_ENTITY_POSITION,
        SET_ENTITY_COORDS_NO_OFFSET,
        SET_ENTITY_COLLISION,
        SET_ENTITY_DYNAMIC,
        REQUEST_SCRIPT_AUDIO_BANK,
        GET_SOUND_ID,
        PLAY_SOUND_FROM_ENTITY,
        STOP_SOUND,
        RELEASE_SOUND_ID,
        TASK_VEHICLE_DRIVE_TO_COORD,
        TASK_PLANE_MISSION,
        SET_VEHICLE_ON_GROUND_PROPERLY,
        IS_CONTROL_JUST_PRESSED,
        BEGIN_TEXT_COMMAND_THEFEED_POST,
        ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        END_TEXT_COMMAND_THEFEED_POST_TICKER,
        BEGIN_TEXT_COMMAND_DISPLAY_HELP,
        END_TEXT_COMMAND_DISPLAY_HELP,
        REQUEST_ANIM_DICT,
        HAS_ANIM_DICT_LOADED,
        TASK_PLAY_ANIM
    }

    /// <summary>
    /// One argument of a native call. An entity is passed as its handle.
    /// </summary>
    public sealed class InputArgument
    {
        private InputArgument(object value)
        {
            Value = value;
        }

        internal object Value { get; }

        public static implicit operator InputArgument(int value)
        {
            return new InputArgument(value);
        }

        public static implicit operator InputArgument(float value)
        {
            return new InputArgument(value);
        }

        public static implicit operator InputArgument(bool value)
        {
            return new InputArgument(value);
        }

        public static implicit operator InputArgument(string value)
        {
            return new InputArgument(value);
        }

        public static implicit operator InputArgument(Entity entity)
        {
            return new InputArgument(entity.Handle);
        }
    }

    public static class Function
    {
        /// <summary>
        /// The text added between a BEGIN_TEXT_COMMAND_* call and its END_TEXT_COMMAND_* call.
        /// </summary>
        private static readonly StringBuilder pendingText = new StringBuilder();

        public static void Call(Hash hash, params InputArgument[] arguments)
        {
            Invoke(hash, arguments);
        }

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            return (T)Invoke(hash, arguments);
        }

        private static object Invoke(Hash hash, InputArgument[] arguments)
        {
            Func<int, string> text = i => (string)arguments[i].Value;
            Func<int, float> number = i => Convert.ToSingle(arguments[i].Value);
            Func<int, bool> flag = i => (bool)arguments[i].Value;
            Func<int, Entity> entity = i => Host.Entity((int)arguments[i].Value);
            switch (hash)
            {
                case Hash.REQUEST_IPL:
                    Host.Ipls.Add(text(0));
                    return null;
                case Hash.IS_IPL_ACTIVE:
                    return Host.Ipls.Contains(text(0));
                case Hash.FREEZE_ENTITY_POSITION:
                    entity(0).IsPositionFrozen = flag(1);
                    return null;
                case Hash.SET_ENTITY_COORDS_NO_OFFSET:
                    entity(0).Position = new Vector3(number(1), number(2), number(3));
                    return null;
                case Hash.SET_ENTITY_COLLISION:
                    entity(0).IsCollisionEnabled = flag(1);
                    return null;
                case Hash.SET_ENTITY_DYNAMIC:
                    entity(0).IsDynamic = flag(1);
                    return null;
                case Hash.REQUEST_SCRIPT_AUDIO_BANK:
                    Host.AudioBanks.Add(text(0));
                    return null;
                case Hash.GET_SOUND_ID:
                    return Host.NewSoundId();
                case Hash.PLAY_SOUND_FROM_ENTITY:
                    // (sound id, sound name, entity, sound set, ...): plays the sound under that id.
                    Host.PlaySound((int)arguments[0].Value, text(1), entity(2));
                    return null;
                case Hash.STOP_SOUND:
                    Host.Sounds.Remove((int)arguments[0].Value);
                    return null;
                case Hash.RELEASE_SOUND_ID:
                    Host.SoundIds.Remove((int)arguments[0].Value);
                    return null;
                case Hash.TASK_VEHICLE_DRIVE_TO_COORD:
                    // (driver, vehicle, x, y, z, speed, _, model, driving style, stop range, _): the
                    // driver takes the vehicle there, stopping within the stop range.
                    entity(1).SetTask(new Vector3(number(2), number(3), number(4)), number(5), number(9));
                    return null;
                case Hash.TASK_PLANE_MISSION:
                    // (pilot, vehicle, target vehicle, target ped, x, y, z, mission, speed, ...): the
                    // pilot flies the vehicle to the point.
                    entity(1).SetTask(new Vector3(number(4), number(5), number(6)), number(8));
                    return null;
                case Hash.SET_VEHICLE_ON_GROUND_PROPERLY:
                    // The stand-in has no ground: the vehicle already stands where it is.
                    return true;
                case Hash.IS_CONTROL_JUST_PRESSED:
                    return Game.IsControlJustPressed((Control)(int)arguments[1].Value);
                case Hash.BEGIN_TEXT_COMMAND_THEFEED_POST:
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP:
                    pendingText.Clear();
                    return null;
                case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
                    pendingText.Append(text(0));
                    return null;
                case Hash.END_TEXT_COMMAND_THEFEED_POST_TICKER:
                    Host.Show("feed", pendingText.ToString());
                    return null;
                case Hash.END_TEXT_COMMAND_DISPLAY_HELP:
                    Host.ShowHelp(pendingText.ToString());
                    return null;
                case Hash.REQUEST_ANIM_DICT:
                    Host.RequestedAnimDicts.Add(text(0));
                    return null;
                case Hash.HAS_ANIM_DICT_LOADED:
                    return Host.LoadedAnimDicts.Contains(text(0));
                case Hash.TASK_PLAY_ANIM:
                    // (ped, dictionary, name, ...): plays only from a loaded dictionary.
                    if (Host.LoadedAnimDicts.Contains(text(1)))
                    {
                        entity(0).PlayAnimation(text(1), text(2));
                    }
                    return null;
                default:
                    throw new ArgumentOutOfRangeException(nameof(hash));
            }
        }
    }
}
