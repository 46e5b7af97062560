using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Nop.Core.Infrastructure;

namespace MelveVo.Plugin.Misc.GuestOrderWithdrawal.Logger;

/// <summary>
/// ZENDATRA Logger
/// </summary>
public class ZENDATRALogger
{
    /// <summary>
    /// Maximum length of log file (bytes)
    /// </summary>
    private const long MaxLogFileSizeBytes = 10 * 1024 * 1024; //10Mb

    /// <summary>
    /// Stores a value indicating whether the debugging information should be displayed.
    /// </summary>
    private readonly bool _showDebugInfo;

    /// <summary>
    /// A static field that stores the full path of the log file.
    /// </summary>
    private static string? LogFilePath;

    //Semaphore для синхронизации доступа
    private static readonly SemaphoreSlim Semaphore = new(1, 1);

    /// <summary>
    /// Initializes a new instance of the ZENDATRALogger class with optional debug information display.
    /// </summary>
    /// <param name="showDebugInfo">True to show debug information; false to hide it. Defaults to false.</param>
    public ZENDATRALogger(bool showDebugInfo = false)
    {
        _showDebugInfo = showDebugInfo;
    }

    /// <summary>
    /// Path to the plugin log file.
    /// </summary>
    /// <remarks>
    /// Stores the path to the *.log file associated with the plugin's system name.
    /// File creation is automatic on first record in ZENDATRALogger.
    /// </remarks>
    private static string ResolveLogFilePath()
    {
        if (LogFilePath is null)
        {
            var pluginName = PluginLog.SystemName
                .Replace("MelveVo.Plugin.Misc.", "");

            if (pluginName.Length == 0)
                pluginName = "Unknown";

            LogFilePath = EngineContext.Current.Resolve<INopFileProvider>().MapPath("/Logs/ZENDATRA/" + pluginName + ".log");
        }

        return LogFilePath;
    }

    /// <summary>
    /// Writes a message to the log file.
    /// </summary>
    public async Task LogMessageAsync(string message)
    {
        try
        {
            if (!_showDebugInfo)
                return;

            message = $"{DateTime.Now.ToString("dd.MM.yy HH:mm:ss.ffffff")}{Environment.NewLine}{message}{Environment.NewLine}{Environment.NewLine}";

            await Semaphore.WaitAsync();

            try
            {
                var fileInfo = new FileInfo(ResolveLogFilePath());
                fileInfo.Directory?.Create();

                if (fileInfo.Exists && fileInfo.Length > MaxLogFileSizeBytes)
                    fileInfo.Delete();

                using var fs = new FileStream(fileInfo.FullName, FileMode.Append, FileAccess.Write, FileShare.Read);
                using var sw = new StreamWriter(fs);
                
                await sw.WriteLineAsync(message);
            }
            finally
            {
                Semaphore.Release();
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Deletes the file if it exists.
    /// </summary>
    /// <remarks>
    /// This method acquires the semaphore before deleting the file.
    /// After the file has been deleted, the semaphore is released.
    /// </remarks>
    public void ClearLogFile()
    {
        Semaphore.Wait();
        try
        {
            var fileInfo = new FileInfo(ResolveLogFilePath());

            if (fileInfo.Exists)
                fileInfo.Delete();
        }
        catch
        {
            // ignored
        }
        finally
        {
            Semaphore.Release();
        }
    }

    ///<summary>
    /// Retrieves the path to the log file.
    ///</summary>
    ///<returns>
    /// The path to the log file as a string.
    ///</returns>
    public string GetLogFilePath()
    {
        return ResolveLogFilePath();
    }

    ///<summary>
    /// Asynchronously reads all bytes from the log file.
    ///</summary>
    ///<returns>
    /// The task result contains an array of bytes read from the log file.
    /// If the log file does not exist, null is returned.
    ///</returns>
    public async Task<byte[]?> ReadAllBytesAsync()
    {
        await Semaphore.WaitAsync();
        try
        {
            var path = ResolveLogFilePath();
            if (!File.Exists(path))
                return null;

            return await File.ReadAllBytesAsync(path);
        }
        catch
        {
            return null;
        }
        finally
        {
            Semaphore.Release();
        }
    }
}
