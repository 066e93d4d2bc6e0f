using System;
using System.Collections.Generic;
using System.Threading;

/// <summary>
/// A class to manage the output to the console.
/// </summary>
public static class LogOutput
{
    /// <summary>
    /// An enum specifying the possible logging categories.
    /// </summary>
    public enum Categories
    {
        /// <summary>
        /// Numeric order matters: a message prints when its category is less than or equal to the
        /// threshold, so Silence (0) blocks every category and Debug (4) lets all through.
        /// </summary>
        Silence = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        Debug = 4
    }

    /// <summary>
    /// The default is Debug, so everything prints until a lower threshold is set.
    /// </summary>
    private static Categories theThreshold = Categories.Debug;
    /// <summary>
    /// Modules and their respective thresholds.
    /// </summary>
    private static Dictionary<string, Categories> theModuleThresholds = new Dictionary<string, Categories>();

    /// <summary>
    /// Sets the threshold.
    /// Prints messages to the console in that category.
    /// If category = INFO, it will print messages in categories INFO, WARNING, and ERROR.
    /// If category = DEBUG, it will print all messages.
    /// </summary>
    public static Categories Threshold
    {
        get { return theThreshold; }
        set { theThreshold = value; }
    }

    /// <summary>
    /// Sets the threshold for just this module.
    /// Prints messages to the console in that category.
    /// If category = INFO, it will print messages in categories INFO, WARNING, and ERROR.
    /// If category = DEBUG, it will print all messages.
    /// </summary>
    public static void SetModuleThreshold(string module, Categories threshold)
    {
        // Setting an existing module's threshold again overwrites it rather than throwing on a
        // duplicate key.
        lock (theModuleThresholds)
        {
            if (theModuleThresholds.ContainsKey(module))
            {
                theModuleThresholds[module] = threshold;
            }
            else
            {
                theModuleThresholds.Add(module, threshold);
            }
        }
    }

    /// <summary>
    /// Removes the module's specified threshold.
    /// Uses the global threshold instead.
    /// </summary>
    public static void RemoveModuleThreshold(string module)
    {
        lock (theModuleThresholds)
        {
            if (theModuleThresholds.ContainsKey(module))
            {
                theModuleThresholds.Remove(module);
            }
            else
            {
                // The missing module is reported as an error under the "LogOutput" module, so it
                // shows only if that module's threshold or the global one allows errors.
                LogError("LogOutput", "No threshold specified for module " + module);
            }
        }
    }

    /// <summary>
    /// Logs a debug message to the console.
    /// </summary>
    public static void LogDebug(string message)
    {
        // A null module skips the module lookup and the thread tag, and only the global threshold
        // applies.
        LogDebug(null, message);
    }

    /// <summary>
    /// Logs a debug message to the console.
    /// Includes the thread ID as well.
    /// </summary>
    public static void LogDebug(string module, string message)
    {
        LogMessage(module, "Debug: " + message, Categories.Debug);
    }

    /// <summary>
    /// Logs an info message to the console.
    /// </summary>
    public static void LogInfo(string message)
    {
        LogInfo(null, message);
    }
    
    /// <summary>
    /// Logs an info message to the console.
    /// Includes the thread ID as well.
    /// </summary>
    public static void LogInfo(string module, string message)
    {
        LogMessage(module, "Info: " + message, Categories.Info);
    }

    /// <summary>
    /// Logs a warning message to the console.
    /// </summary>
    public static void LogWarning(string message)
    {
        LogWarning(null, message);
    }

    /// <summary>
    /// Logs a warning message to the console.
    /// Includes the thread ID as well.
    /// </summary>
    public static void LogWarning(string module, string message)
    {
        LogMessage(module, "Warning: " + message, Categories.Warning);
    }

    /// <summary>
    /// Logs an error message to the console.
    /// </summary>
    public static void LogError(string message)
    {
        LogError(null, message);
    }

    /// <summary>
    /// Logs an error message to the console.
    /// Includes the thread ID as well.
    /// </summary>
    public static void LogError(string module, string message)
    {
        LogMessage(module, "Error: " + message, Categories.Error);
    }

    /// <summary>
    /// Logs a message to the console.
    /// Includes the thread ID as well when a module is given.
    /// </summary>
    private static void LogMessage(string module, string message, Categories category)
    {
        if (module != null)
        {
            lock (theModuleThresholds)
            {
                if (theModuleThresholds.ContainsKey(module))
                {
                    // A module's own threshold replaces the global one entirely, so a module set
                    // to Debug prints debug output even when the global threshold is Error, and a
                    // module set to Silence prints nothing.
                    if (category <= theModuleThresholds[module])
                    {
                        // The hash code of the current Thread object stands in as the thread tag,
                        // so messages from different threads of one module can be told apart.
                        Console.Write(module + "(T" + Thread.CurrentThread.GetHashCode() + ") - " + message + "\n");
                    }
                }
                else if (category <= theThreshold)
                {
                    Console.Write(module + "(T" + Thread.CurrentThread.GetHashCode() + ") - " + message + "\n");
                }
            }
        }
        else
        {
            if (category <= theThreshold)
            {
                Console.Write(message + "\n");
            }
        }
    }
}
