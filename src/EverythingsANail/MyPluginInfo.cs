namespace EverythingsANail;

public static class MyPluginInfo
{
    /// <summary>
    /// The identifier under which the plugin is loaded.
    /// </summary>
    public const string PLUGIN_GUID = "ralletro.EverythingsANail";
    public const string PLUGIN_NAME = "EverythingsANail";
    public const string PLUGIN_VERSION = "1.0.3";
}
