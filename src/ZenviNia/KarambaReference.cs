namespace ZenviNia
{
    /// <summary>Enumeration indicating version of karamba referenced for a sequence of methods</summary>
    internal enum KarambaReference
    {
        /// <summary>
        /// Values run from newest to oldest supported Karamba; None means no supported install.
        /// </summary>
        Latest = 0,
        Penultimate = 1,
        Antepenultimate = 2,
        Preantepenultimate = 3,
        None = 4
    }
}
