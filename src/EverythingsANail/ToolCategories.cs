using System;

namespace EverythingsANail;

/// <summary>Which kinds of tool the hammer can pretend to be. Matched against item data rather than names.</summary>
[Flags]
public enum ToolCategories
{
    /// <summary>
    /// Flags: a rule's enabled categories combine with OR, e.g. Logging | Mining is 48.
    /// </summary>
    None = 0,
    /// <summary>Anything with build pieces: hammer, hoe, cultivator.</summary>
    Building = 1 << 0,
    Butchering = 1 << 1,
    Harvesting = 1 << 2,
    Fishing = 1 << 3,
    Logging = 1 << 4,
    Mining = 1 << 5,
}
