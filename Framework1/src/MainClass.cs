/*
 * Runs the whole program from its constructor. It loads plugins from the DLLs in the base
 * directory, starts the network interface, and polls every 100 ms until the playfield reports that
 * the game has ended; it then stops the network and the visualization plugins. Each received frame
 * updates the one shared Playfield, which is then handed to every plugin. Key, bot status and
 * calibration changes raised by plugins are passed on to all plugins in the same way.
 */
using System;

using System.IO;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;

namespace Framework1
{
	internal class MainClass : IPluginHost
	{
		/// <summary>
		/// RegisterPlugin compares this with each bot plugin's ToString; bots with any other name
		/// are registered, but their events are not subscribed.
		/// </summary>
		private const string theUseBotName = "Bot1Delta"; 
		
		
		private NetworkInterface theNetworkInterface;
		private List<IPlugin> thePlugins = new List<IPlugin>();
		private Playfield thePlayfield = new Playfield();
		private DateTime theStartTime = DateTime.Now;
		private GameCalibration theCalibration = new GameCalibration();
		
		/// <summary>
		/// Plugins are searched before the network starts, so frames are not delivered while the
		/// plugin list is still empty. The constructor does not return until the game has ended.
		/// </summary>
		private MainClass(string ipAddress)
		{
			LogOutput.Threshold = LogOutput.Categories.Info;
			LogOutput.LogInfo("Main", "Starting Framework 1");
			
			SearchPlugins();
		
			theNetworkInterface = new NetworkInterface(ipAddress);
			
			theNetworkInterface.FrameReceived += new FrameReceivedEventHandler(NetworkInterface_FrameReceived);
			theNetworkInterface.Start();

			// The thread blocks here; frames are processed by the FrameReceived handler, and this
			// loop only checks GameEnded and logs.
			while (!thePlayfield.GameEnded)
			{
				Thread.Sleep(100);
				LogOutput.LogDebug("Main", "Screen text: " + thePlayfield.ScreenText);
				LogOutput.LogDebug("Main", "Running time: " + (DateTime.Now - theStartTime));
			}

			theNetworkInterface.Stop();
			StopPlugins();
			
			LogOutput.LogInfo("Main", "Total running time: " + (DateTime.Now - theStartTime));
		}

		public static void Main(string[] args)
		{			
			// Exactly one argument, the IP address, is required; otherwise the process exits with
			// code 1.
			if (args.Length != 1)
			{
				Console.WriteLine("Need parameter <IP-Address>\n");
				Environment.Exit(1);
			}
			
			new MainClass(args[0]);
		}

		private void SearchPlugins()
		{
			LogOutput.LogInfo("Main.Plugin", "Searching for plugins");
			
			thePlugins.Clear();
			
		  	// Every .dll in the base directory except the four listed helper libraries is loaded
		  	// by its file name.
		  	foreach(string fn in Directory.GetFiles(Thread.GetDomain().BaseDirectory))
		  	{
		  		if (fn.EndsWith(".dll") && 
		  		    Path.GetFileNameWithoutExtension(fn) != "GLUtils" && 
		  		    Path.GetFileNameWithoutExtension(fn) != "OutputUtils" && 
		  			Path.GetFileNameWithoutExtension(fn) != "Tao.Sdl" &&
		  			Path.GetFileNameWithoutExtension(fn) != "Tao.OpenGl")
			  	{
			  		try
			  		{
			  			string assemblyName = Path.GetFileNameWithoutExtension(fn);
			  			LogOutput.LogDebug("Main.Plugin", "Checking file: " + assemblyName);
						Assembly assembly = Assembly.Load(assemblyName);
						
				  		LogOutput.LogDebug("Main.Plugin", "Checking assembly: " + assemblyName);
				  		foreach( Type tp in assembly.GetTypes() )
				  		{
				  			LogOutput.LogDebug("Main.Plugin", "Checking type: " + tp.Name);
				  			
				  			// Every non-abstract type is created through its parameterless
				  			// constructor and then cast to IPlugin. A type that is not a plugin is
				  			// still constructed before the cast fails and the type is skipped.
				  			if ( ! tp.IsAbstract )
				  			{
					  			try
					  			{
					  				IPlugin plugin = (IPlugin) Activator.CreateInstance(tp);
					  				if (plugin != null)
					  				{
					  					LogOutput.LogDebug("Main.Plugin", "Found plugin: " + plugin.ToString() + " (" + tp.Name + ")");
					  					// In the template classes, assigning Host calls
					  					// RegisterPlugin, which is how the plugin reaches
					  					// thePlugins.
					  					plugin.Host = this;
					  				}
					  			}
					  			catch (InvalidCastException)
					  			{
					  		  		LogOutput.LogDebug("Main.Plugin", "Cannot convert '" + tp.Name + "' into plugin. Skipping type");
					  			}
					  			catch (MissingMethodException)
					  			{
					  		  		LogOutput.LogDebug("Main.Plugin", "No standard constructor of '" + tp.Name + "' found. Skipping type");
					  			}
					  			catch (Exception e)
					  			{
					  		  		LogOutput.LogWarning("Main.Plugin", "Cannot create '" + tp.Name + "': " + e.GetBaseException().Message + ". Skipping type");
					  			}
				  			}
				  		}
					}
					catch (Exception e)
					{
						// A failure while loading an assembly or listing its types skips that
						// file, but the search continues with the next file.
						LogOutput.LogError("Main.Plugin", "received unhandled error message during plugin search: " + e.ToString());
					}
				}
		    }
		}
		
		public void RegisterPlugin(IPlugin plugin)
		{
			LogOutput.LogInfo("Main.Plugin", "Plugin registered: " + plugin.ToString());
			
			thePlugins.Add(plugin);
			
			// Key and status events are subscribed only for the chosen bot.
			if (plugin.PluginType == PluginTypes.BotPlugin && plugin.ToString() == theUseBotName)
			{
				LogOutput.LogInfo("Main.Plugin", "Using bot plugin: " + plugin.ToString());
				((IBotPlugin) plugin).ChangeKeys += new ChangeKeysEventHandler(Plugin_ChangeKeys);
				((IBotPlugin) plugin).ChangeBotStatus += new ChangeBotStatusEventHandler(Plugin_ChangeBotStatus);
			}
			
			if ( plugin.PluginType == PluginTypes.VisualizationPlugin )
			{
				LogOutput.LogInfo("Main.Plugin", "Creating new thread for plugin " + plugin.ToString());

				// Each visualization plugin runs on its own background thread, so it does not keep
				// the process alive after the main thread finishes.
				Thread thread = new Thread(new ThreadStart(((IVisualizationPlugin) plugin).StartVisualization));
				thread.IsBackground = true;
				thread.Start();
			}
			
			if ( plugin.PluginType == PluginTypes.StatisticsPlugin )
			{
				((IStatisticsPlugin) plugin).ChangeCalibration += new ChangeCalibrationEventHandler(Plugin_ChangeCalibration);
			}
		}
		
		private void StopPlugins()
		{
			LogOutput.LogInfo("Main.Plugin", "Stopping all visualization plugins");

			foreach(IPlugin plugin in thePlugins)
			{
				if ( plugin.PluginType == PluginTypes.VisualizationPlugin )
				{
					((IVisualizationPlugin) plugin).StopVisualization();
				}
			}
		}
		
		private void Plugin_ChangeKeys(object sender, ChangeKeysEventArgs e)
		{
			LogOutput.LogDebug("Main", "Request to send keys " + e.keys.ToString());
			// The same KeySet object is handed to the network interface and to every plugin,
			// including the bot that sent it.
			theNetworkInterface.CurrentKeys = e.keys;

			foreach(IPlugin plugin in thePlugins)
			{
				plugin.UpdateCurrentKeys(e.keys);
			}
			
		}

		private void Plugin_ChangeBotStatus(object sender, ChangeBotStatusEventArgs e)
		{
			LogOutput.LogDebug("Main", "Bot status changes: " + e.status.ToString());

			foreach(IPlugin plugin in thePlugins)
			{
				plugin.UpdateBotStatus(e.status);
			}
		}
		
		private void Plugin_ChangeCalibration(object sender, ChangeCalibrationEventArgs e)
		{
			LogOutput.LogDebug("Main", "Game calibration changes: " + e.calibration.ToString());
			theCalibration = e.calibration;
			
			foreach(IPlugin plugin in thePlugins)
			{
				// Each plugin receives its own Clone instead of the stored calibration instance.
				plugin.UpdateCalibration(theCalibration.Clone());
			}
		}

		private void NetworkInterface_FrameReceived(object sender, FrameReceivedEventArgs e)
		{
			LogOutput.LogDebug("Main", "Frame received");
			// A null packet is only logged; it is still passed to Playfield.Update, whose catch
			// logs any parse error, and the plugins are still updated.
			if (e.framePackage == null)
			{
				LogOutput.LogError("Main", "Received frame packet is a null pointer");
			}
			
			thePlayfield.Update(e.framePackage);
			foreach(IPlugin plugin in thePlugins)
			{
			  	// All plugins receive the same Playfield object.
			  	plugin.UpdatePlayfield(thePlayfield);
			}
		}
	}
}
