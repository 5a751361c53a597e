using System;

namespace ZenteNix.Neon {
    /// <summary>
    /// State kept as parsed-JSON objects (dictionaries, lists, strings, numbers, bools). Dirtied
    /// tells the PersistenceTracker that the state changed and must be saved.
    /// </summary>
    public interface IJsonSerializable {
        event EventHandler<DirtiedEventArgs> Dirtied;

        /// <summary>Local gives everything for a full local save, Remote only what syncs (null for none).</summary>
        object SerializeToJson(SerializationType type);
        void DeserializeFromJson(object serialized);
        /// <summary>Merges the cloud save into this state; baseData is SerializeBaseRemoteState from the last sync.</summary>
        void MergeFromJson(object remoteData, object baseData);
        object SerializeBaseRemoteState();
    }
}
