/*
 * Constants identifying the plugin: its unique id, display name and version.
 */
namespace ShrineBag {
    public static class PluginInfo {
        public const string PLUGIN_GUID = "com.solnoto.shrinebag";
        public const string PLUGIN_NAME = "Shrine Bag";
        public const string PLUGIN_VERSION = "1.2.2";
    }
}
