/*
 * Finds the path of the running program's file by trying several lookups in turn, and returns the
 * first candidate that exists on disk. Each lookup sits in its own try block, so an exception only
 * logs a console line and moves on to the next. Lookups run in order: the process main module, the
 * executing assembly location, the base directory plus the process name, and then a macOS-only
 * retry of the main module. If all of them fail, it returns a path built from the current working
 * directory without confirming that the file exists.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace RemotelyOS.Shared
{
    /// <summary>
    /// Helper class for cross-platform process and executable path detection.
    /// </summary>
    public static class ProcessHelper
    {
        /// <summary>
        /// Gets the full path to the current executable in a cross-platform compatible way.
        /// </summary>
        /// <returns>Full path to the executable, or a best-guess path in the current directory if unable to determine</returns>
        public static string GetExecutablePath()
        {
            // Method 1: Try Process.GetCurrentProcess().MainModule.FileName (most reliable if accessible)
            try
            {
                // Reading MainModule can throw, for example when the process cannot query its own
                // modules; the catch below turns that into a logged fallthrough.
                var mainModule = Process.GetCurrentProcess().MainModule;
                if (mainModule != null && !string.IsNullOrWhiteSpace(mainModule.FileName))
                {
                    string path = mainModule.FileName;
                    // A path is returned only if the file exists, so a stale or virtual module
                    // name falls through to the next lookup.
                    if (File.Exists(path))
                    {
                        Console.WriteLine($"[GetExecutablePath] Method 1 (MainModule): {path}");
                        return path;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GetExecutablePath] Method 1 failed: {ex.Message}");
            }

            // Method 3: Try Assembly.GetExecutingAssembly().Location (works but might return .dll)
            try
            {
                // The location may be blank, for example for an assembly loaded without a file,
                // and a blank value skips straight to the base-directory lookup.
                string assemblyLocation = System.Reflection.Assembly.GetExecutingAssembly().Location;
                if (!string.IsNullOrWhiteSpace(assemblyLocation))
                {
                    // Use the assembly location if the file exists
                    if (File.Exists(assemblyLocation))
                    {
                        Console.WriteLine($"[GetExecutablePath] Method 3 (Assembly.Location): {assemblyLocation}");
                        // Under a host, this can return a .dll rather than an .exe. If
                        // C:\app\Foo.dll exists, it is returned here, so the .exe swap below only
                        // runs when the reported .dll is missing.
                        return assemblyLocation;
                    }
                    
                    // If it's a .dll on Windows, try .exe
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) && 
                        assemblyLocation.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                    {
                        // ChangeExtension only swaps the suffix, so C:\app\Foo.dll becomes
                        // C:\app\Foo.exe in the same folder.
                        string exePath = Path.ChangeExtension(assemblyLocation, ".exe");
                        if (File.Exists(exePath))
                        {
                            Console.WriteLine($"[GetExecutablePath] Method 3b (Assembly.Location -> .exe): {exePath}");
                            return exePath;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GetExecutablePath] Method 3 failed: {ex.Message}");
            }

            // Method 4: Try AppContext.BaseDirectory + process name
            try
            {
                // ProcessName carries no extension, so the file name is built per platform. With
                // base directory /opt/app/ and process Foo, Unix checks /opt/app/Foo, while
                // Windows checks Foo.exe and then Foo.dll.
                string baseDir = AppContext.BaseDirectory;
                string processName = Process.GetCurrentProcess().ProcessName;
                
                if (!string.IsNullOrWhiteSpace(baseDir) && !string.IsNullOrWhiteSpace(processName))
                {
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // Windows: try .exe first, then .dll
                        string exePath = Path.Combine(baseDir, $"{processName}.exe");
                        if (File.Exists(exePath))
                        {
                            Console.WriteLine($"[GetExecutablePath] Method 4a (BaseDirectory + .exe): {exePath}");
                            return exePath;
                        }
                        
                        string dllPath = Path.Combine(baseDir, $"{processName}.dll");
                        if (File.Exists(dllPath))
                        {
                            Console.WriteLine($"[GetExecutablePath] Method 4b (BaseDirectory + .dll): {dllPath}");
                            return dllPath;
                        }
                    }
                    else
                    {
                        // Unix-like: try without extension
                        string execPath = Path.Combine(baseDir, processName);
                        if (File.Exists(execPath))
                        {
                            Console.WriteLine($"[GetExecutablePath] Method 4c (BaseDirectory + no ext): {execPath}");
                            return execPath;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GetExecutablePath] Method 4 failed: {ex.Message}");
            }

            // Method 6: Platform-specific detection
            try
            {
                // This is reached only when every earlier lookup returned nothing. On macOS it
                // reads MainModule again through null-conditional access, so a null module yields
                // a null path instead of an exception.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    // macOS: Try Process.MainModule
                    string mainModulePath = Process.GetCurrentProcess().MainModule?.FileName;
                    if (!string.IsNullOrWhiteSpace(mainModulePath) && File.Exists(mainModulePath))
                    {
                        Console.WriteLine($"[GetExecutablePath] Method 6 (macOS): {mainModulePath}");
                        return mainModulePath;
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine($"[GetExecutablePath] Method 6 failed: {ex.Message}");
            }

            // Method 7: Last resort - construct from current directory
            // WARNING: This can fail if the application is run from a different directory
            try
            {
                // From here on, the result depends on the working directory rather than on where
                // the program lives.
                string currentDir = Directory.GetCurrentDirectory();
                string processName = Process.GetCurrentProcess().ProcessName;
                
                string fallbackPath;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // Try .exe first, then no extension
                    fallbackPath = Path.Combine(currentDir, $"{processName}.exe");
                    // On Windows, if Foo.exe is absent, the bare name Foo is used, and it is not
                    // checked either.
                    if (!File.Exists(fallbackPath))
                    {
                        fallbackPath = Path.Combine(currentDir, processName);
                    }
                }
                else
                {
                    fallbackPath = Path.Combine(currentDir, processName);
                }

                Console.WriteLine($"[GetExecutablePath] FALLBACK: Using current directory: {fallbackPath}");
                Console.WriteLine($"[GetExecutablePath] WARNING: Could not reliably determine executable path!");
                // Callers may receive a path that does not exist, so they should check it before
                // launching or copying it.
                return fallbackPath;
            }
            catch
            {
                // Ultimate fallback
                string ultimateFallback = Path.Combine(Directory.GetCurrentDirectory(), "app");
                // Any exception in the block above leads here, where the fixed name "app" is
                // joined to the current directory. The GetCurrentDirectory call in this catch is
                // not wrapped, so an exception from it reaches the caller.
                Console.WriteLine($"[GetExecutablePath] ULTIMATE FALLBACK: {ultimateFallback}");
                return ultimateFallback;
            }
        }
    }
}
