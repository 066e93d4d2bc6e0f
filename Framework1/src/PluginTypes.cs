/*
 * The three plugin kinds a plugin reports through IPlugin.PluginType.
 */
namespace Framework1
{
    public enum PluginTypes { BotPlugin, StatisticsPlugin, VisualizationPlugin }
}
