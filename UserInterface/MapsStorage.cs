using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using NetworkClasses;
using Newtonsoft.Json;
using Position = GameModel.Drawing.Position;

namespace UserInterface
{
    /// <summary>
    /// The custom maps, kept in one file as a JSON list of stored maps.
    /// </summary>
    public class MapsStorage : IEnumerable<StoredMap>
    {
        private readonly List<StoredMap> maps;

        private MapsStorage(List<StoredMap> maps)
        {
            this.maps = maps;
        }

        /// <summary>
        /// A missing or unreadable file gives an empty storage.
        /// </summary>
        public static MapsStorage LoadStorage(string fileName)
        {
            try
            {
                return new MapsStorage(File.ReadAllText(fileName).FromJson<List<StoredMap>>());
            }
            catch (Exception e)
            {
                Console.WriteLine("Loading maps storage failed:");
                Console.WriteLine(e.Message);
                return new MapsStorage(new List<StoredMap>());
            }
        }

        public void Store(string fileName)
        {
            try
            {
                File.WriteAllText(fileName, maps.ToJson());
            }
            catch (Exception e)
            {
                Console.WriteLine("Storing maps storage failed:");
                Console.WriteLine(e.Message);
            }
        }

        public bool ContainsName(string name) => maps.Exists(map => map.Name == name);

        public StoredMap GetMap(string name) => maps.Find(map => map.Name == name);

        public void AddMap(Position position, string name) => maps.Add(new StoredMap(name, position));

        public void RemoveMap(string name) => maps.RemoveAll(map => map.Name == name);

        public IEnumerator<StoredMap> GetEnumerator() => maps.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class StoredMap
    {
        [JsonProperty]
        public string Name { get; private set; }

        [JsonProperty]
        private string SerializedPosition { get; set; }

        /// <summary>
        /// The position is deserialized anew on every call, as CampaignLevel does, so the stored
        /// map is never changed through it.
        /// </summary>
        public Position GetPosition() => SerializedPosition.FromJson<Position>();

        // Serialization Constructor
        public StoredMap()
        {}

        public StoredMap(string name, Position position)
        {
            Name = name;
            SerializedPosition = position.ToJson();
        }
    }
}
