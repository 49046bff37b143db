/*
 * Defines the tool category flags and the plugin's identity constants.
 */
using System;

namespace EverythingsANail;

[Flags]
public enum ToolCategories
{
    None = 0,
    /// <summary>
    /// Each category has its own bit so that categories combine: Building | Mining is 1 | 32 = 33.
    /// </summary>
    Building = 1 << 0,
    Butchering = 1 << 1,
    Harvesting = 1 << 2,
    Fishing = 1 << 3,
    Logging = 1 << 4,
    Mining = 1 << 5,
    Snow = 1 << 6,
}

public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "ralletro.EverythingsANail";
    public const string PLUGIN_NAME = "EverythingsANail";
    public const string PLUGIN_VERSION = "1.2.0";
}
