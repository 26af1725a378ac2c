/*
 * Holds an offline player's IDs, name and move count as plain settable properties.
 */
using UnityEngine;

    public class OfflinePlayerInfo
    {
        public int ID { get; set; }
        public int DB_ID { get; set; }
        public string Name { get; set; }
        public int Moves { get; set; }
    }
