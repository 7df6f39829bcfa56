/*
 * Pairs a Plugin with a reflected MethodInfo; the constructor sets both, and both stay settable
 * afterwards.
 */
using System.Reflection;

namespace Sysazo.Core.Plugins
{
	public class PluginMethod
	{
		public PluginMethod(Plugin plugin, MethodInfo method)
		{
			Plugin = plugin;
			Method = method;
		}

		public Plugin Plugin { get; set; }

		public MethodInfo Method { get; set; }
	}
}
