namespace Utils.Convenience {
    /// <summary>
    /// Where the Log* helpers write; flags, so one call can go to several targets.
    /// </summary>
    [System.Flags]
    public enum LogDestination {
        UnityDebug = 1,
        File = 2
    }
}
