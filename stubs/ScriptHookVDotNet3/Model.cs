// Stand-in for the game's script host API, which can't run here: models, and the model names that
// the scripts use. Whether a model is requested, loaded or missing is kept by the host per model.
using StandIn;

namespace GTA
{
    /// <summary>
    /// A model, known by its hash. A model named by a string hashes its lower-case name.
    /// </summary>
    public sealed class Model
    {
        public Model(string name) : this(HashOf(name))
        {
            Host.ModelNames[Hash] = name;
        }

        public Model(int hash)
        {
            Hash = hash;
        }

        public static implicit operator Model(VehicleHash hash)
        {
            return new Model(hash.ToString());
        }

        public static implicit operator Model(PedHash hash)
        {
            return new Model(hash.ToString());
        }

        public int Hash { get; }

        /// <summary>
        /// Every model is valid unless the host has marked it missing.
        /// </summary>
        public bool IsValid
        {
            get { return !Host.MissingModels.Contains(Hash); }
        }

        public bool IsInCdImage
        {
            get { return IsValid; }
        }

        public bool IsLoaded
        {
            get { return Host.LoadedModels.Contains(Hash); }
        }

        /// <summary>
        /// Asks for the model; a valid one is loaded at the start of the next frame.
        /// </summary>
        public void Request()
        {
            if (IsValid && !IsLoaded)
            {
                Host.RequestedModels.Add(Hash);
            }
        }

        /// <summary>
        /// Requests the model, then waits until it is loaded or timeoutMs of game time has passed.
        /// </summary>
        public bool Request(int timeoutMs)
        {
            Request();
            int startTime = Game.GameTime;
            while (!IsLoaded && Game.GameTime - startTime < timeoutMs)
            {
                Script.Wait(0);
            }
            return IsLoaded;
        }

        /// <summary>
        /// Releases the model: it is no longer requested or loaded.
        /// </summary>
        public void MarkAsNoLongerNeeded()
        {
            Host.RequestedModels.Remove(Hash);
            Host.LoadedModels.Remove(Hash);
        }

        /// <summary>
        /// The model's name where one is known, else its hash.
        /// </summary>
        public override string ToString()
        {
            string name;
            return Host.ModelNames.TryGetValue(Hash, out name) ? name : Hash.ToString();
        }

        private static int HashOf(string name)
        {
            // Jenkins' one-at-a-time hash of the lower-case name.
            uint hash = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            return unchecked((int)hash);
        }
    }

    public enum VehicleHash
    {
        Lazer,
        Hydra,
        Besra
    }

    public enum PedHash
    {
        Pilot01SMY
    }
}
