namespace ZenteNix.Neon {
    /// <summary>
    /// Local data is saved on the device only; Remote data is also synced to the cloud save.
    /// </summary>
    public enum SerializationType {
        Local,
        Remote,
    }
}
