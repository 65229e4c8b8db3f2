/*
 * Runs a configured program, document, folder or URL as a workflow step and reports back on the
 * process it started or reused. ExecuteStep reads the step parameters. CreateProcessStartInfo
 * turns the FILE text into an executable path plus arguments by searching PATH, the working
 * directory, the App Paths registry key and file associations (through GetDocumentCommandLine).
 * StartOrGetExistingProcess then reuses a matching running process or starts a new one. Afterwards
 * the step can wait for input idle, find and focus the main window through GetProcessHwnd, and
 * wait for exit under a time limit while redirected output is read. It writes the process id,
 * window, exit code and output to variables, files or a dataset.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using AutoMate.Plugins.Runtime;
using AutoMate.Utilities.WinApi;
using Microsoft.Win32;
using System.Threading;
using System.IO;
using AutoMate.Plugins.Utilities;
using AutoMate.Plugins.SystemPlugin.Actions.Run;
using AutoMate.Plugins.SystemPlugin.Activities.Run;
using AutoMate.Plugins.Types;
using AutoMate.Resources.Plugins.SystemPlugin;
using System.Diagnostics;
using AutoMate.Plugins;

namespace AutoMate.Plugins.SystemPlugin.Runtime.Activities.Run
{
	/// <summary>
	/// Runtime for RunActivity with ExecuteStep as its entry point; the class declares no fields,
	/// so the helpers keep no state between calls.
	/// </summary>
	[ActivityRuntime(Executes = typeof(RunActivity))]
	public class RunRuntime : ActivityRuntime
	{
		/// <summary>
		/// Shell API that writes the executable associated with a file into the StringBuilder; a
		/// return value above 32 means success, which GetDocumentCommandLine checks.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("shell32.dll", EntryPoint = "FindExecutable")]
		public extern static IntPtr FindExecutable(string lpFile, string lpDirectory, StringBuilder lpResult);

    	/// <summary>
    	/// Any value other than Hidden, Minimized or Maximized, Normal included, starts the process
    	/// window normally.
    	/// </summary>
    	private static System.Diagnostics.ProcessWindowStyle GetProcessWindowStyle(WindowStateType wsType)
		{
    		switch (wsType)
			{
    			case WindowStateType.Hidden:
    				return System.Diagnostics.ProcessWindowStyle.Hidden;
    			case WindowStateType.Minimized:
    				return System.Diagnostics.ProcessWindowStyle.Minimized;
    			case WindowStateType.Maximized:
    				return System.Diagnostics.ProcessWindowStyle.Maximized;
    			default:
    				return System.Diagnostics.ProcessWindowStyle.Normal;
    		}
    	}

    	/// <summary>
    	/// Same mapping for ShowWindow constants, with SW_SHOW as the fallback.
    	/// </summary>
    	private static AutoMate.Utilities.WinApi.Enum.SW GetShowWindowStyle(WindowStateType wsType)
		{
    		switch (wsType)
			{
    			case WindowStateType.Hidden:
    				return AutoMate.Utilities.WinApi.Enum.SW.SW_HIDE;
    			case WindowStateType.Minimized:
    				return AutoMate.Utilities.WinApi.Enum.SW.SW_MINIMIZE;
    			case WindowStateType.Maximized:
    				return AutoMate.Utilities.WinApi.Enum.SW.SW_SHOWMAXIMIZED;
    			default:
    				return AutoMate.Utilities.WinApi.Enum.SW.SW_SHOW;
    		}
    	}

        /// <summary>
        /// Finds a usable top-level window for a started process, tolerating processes that exit
        /// early or create their window late. In each of two rounds, an exited process is replaced
        /// by a by-name search over running processes, so a launcher that hands off to another
        /// process still yields a window. Otherwise the window comes from an enumeration by process
        /// id or from MainWindowHandle, and when neither exists it polls for up to two seconds. Any
        /// exception yields IntPtr.Zero.
        /// </summary>
        private static IntPtr GetProcessHwnd(System.Diagnostics.Process p, string executable)
        {
            try
            {
                // Two rounds of up to 2000 ms polling each give a slow window about four seconds
                // before the final MainWindowHandle read.
                for (int attempt = 0; attempt < 2; attempt++)
                {
                    if (p.HasExited)
                    {
                        try
                        {
                            return GetWindowHandleFromProcessName(executable, true);
                        }
                        catch
                        {
                            return IntPtr.Zero;
                        }
                    }
                    try
                    {
                        // MainWindowHandle can stay zero for windows not treated as the main one,
                        // so all top-level windows are searched for one owned by this process id.
                        if (p.MainWindowHandle == IntPtr.Zero)
                        {
                            IntPtr foundHwnd = FindHwnd(p.Id);
                            if (foundHwnd != IntPtr.Zero)
                            {
                                return foundHwnd;
                            }
                        }
                    }
                    catch
                    {
                        return IntPtr.Zero;
                    }
                    try
                    {
                        if (p.MainWindowHandle != IntPtr.Zero)
                        {
                            return p.MainWindowHandle;
                        }
                    }
                    catch
                    {
                        return IntPtr.Zero;
                    }

                    const int timeout = 2000;
                    int sleep = 0;
                    // Refresh is needed because Process caches MainWindowHandle; without it the
                    // next round would read the stale zero. The loop ends early once the process
                    // exits, so the next round switches to the by-name search.
                    while (!p.HasExited && sleep < timeout)
                    {
                        Thread.Sleep(50);
                        sleep += 50;
                        p.Refresh();
                    }
                }

                return p.MainWindowHandle;
            }
            catch
            {
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Returns the first top-level window whose owning process id equals procId, or
        /// IntPtr.Zero; returning false from the callback stops the enumeration at that match.
        /// </summary>
        private static IntPtr FindHwnd(int procId)
        {
            IntPtr foundHwnd = IntPtr.Zero;
            EnumWindows(delegate(IntPtr hwnd, IntPtr lP)
            {
                uint wndProcId;
                // GetWindowThreadProcessId returns the owning thread id, so zero means the call
                // failed and the out value is ignored.
                if (Windows.GetWindowThreadProcessId(hwnd, out wndProcId) != 0 && wndProcId == procId)
                {
                    foundHwnd = hwnd;
                    return false;
                }
                return true;
            }, IntPtr.Zero);

            return foundHwnd;
        }

        private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        static extern bool EnumWindows(EnumWindowsProc callback, IntPtr extraData);

        /// <summary>
        /// Returns the main window of the first running process that matches executable and has
        /// one, or IntPtr.Zero. With compareByName false and both paths rooted, full paths must
        /// match ignoring case; otherwise only file names without extension are compared, so
        /// C:\A\tool.exe matches a running D:\B\TOOL.EXE.
        /// </summary>
        private static IntPtr GetWindowHandleFromProcessName(string executable, bool compareByName)
        {
			var file = new FileInfo(executable);
        	var ps = System.Diagnostics.Process.GetProcesses();

        	foreach (var p in ps)
        	{
				string filePath;
				FileInfo runningAppFile;

				// Reading MainModule throws for processes that cannot be inspected or have just
				// exited; those are skipped rather than failing the search.
				try
				{
					filePath = p.MainModule.FileName;
					runningAppFile = new FileInfo(filePath);
				}
				catch
				{
					continue;
				}

				if (!compareByName && IsPathRooted(executable) && IsPathRooted(filePath))
				{
					if (runningAppFile.FullName.Equals(file.FullName, StringComparison.InvariantCultureIgnoreCase))
					{
						if (p.MainWindowHandle != IntPtr.Zero)
							return p.MainWindowHandle;
					}
				}
				else
				{
					if (Path.GetFileNameWithoutExtension(runningAppFile.Name).Equals(Path.GetFileNameWithoutExtension(file.Name), StringComparison.InvariantCultureIgnoreCase))
					{
						if (p.MainWindowHandle != IntPtr.Zero)
							return p.MainWindowHandle;
					}
				}
        	}

        	return IntPtr.Zero;
        }

		/// <summary>
		/// With SINGLEINSTANCE set, returns an already running process for the same executable
		/// instead of starting one, preferring a match with a main window and otherwise the first
		/// match. Matching uses the same full-path or name rule as GetWindowHandleFromProcessName.
		/// Errors while checking the matches fall through to starting a new process.
		/// </summary>
		private System.Diagnostics.Process StartOrGetExistingProcess(System.Diagnostics.ProcessStartInfo startInfo, AmlParam p, bool runAsConsoleApp)
		{
			bool asExplorer = !runAsConsoleApp && p.GetBoolean("ASEXPLORER");
       		var executable = startInfo.FileName;

			if (p.GetBoolean("SINGLEINSTANCE"))
			{
				var compareByName = p.GetBoolean("COMPAREBYNAME");
					
				var fileName = new FileInfo(executable);
				var processes = System.Diagnostics.Process.GetProcesses();

				var sameFileProcesses = new List<System.Diagnostics.Process>();

				foreach (var p2 in processes)
				{
					string filePath;
					FileInfo runningAppFile;

					try
					{
                		filePath = p2.MainModule.FileName;
                		runningAppFile = new FileInfo(filePath);
					}
					catch
					{
						continue;
					}

					if (!compareByName && IsPathRooted(executable) && IsPathRooted(filePath))
					{
						if (runningAppFile.FullName.Equals(fileName.FullName, StringComparison.InvariantCultureIgnoreCase))
						{
							sameFileProcesses.Add(p2);
						}
					}
					else
					{
						if (Path.GetFileNameWithoutExtension(runningAppFile.Name).Equals(Path.GetFileNameWithoutExtension(fileName.Name), StringComparison.InvariantCultureIgnoreCase))
						{
							sameFileProcesses.Add(p2);
						}
					}
				}

        		try
        		{	
					// The running message is logged whenever any match exists, before choosing
					// which one to return.
					if (sameFileProcesses.Count > 0)
						Log(R.ActivityRunningRunRunning_f, executable);
					
            		foreach (var p2 in sameFileProcesses)
            		{
                		if (p2.MainWindowHandle != IntPtr.Zero)
                    		return p2;
            		}

            		if (sameFileProcesses.Count > 0)
                		return sameFileProcesses[0];
        		}
        		catch
        		{
        		}
			}

			Log(R.ActivityRunningRunStarting_f, startInfo.FileName);

			try
			{
				try
				{
					return System.Diagnostics.Process.Start(startInfo);
				}
				catch
				{
					// For a non-console, non-explorer run, a failed start is retried once with the
					// command rebuilt by CommandLine from the raw FILE and DEFAULTFOLDER
					// parameters; if CommandLine itself throws, FILE is started as is with no
					// arguments. Console and explorer runs rethrow the first failure.
					if (!asExplorer && !runAsConsoleApp)
					{
						try
						{
							var cmd = new CommandLine(p.GetString("FILE"), p.GetString("DEFAULTFOLDER"), asExplorer);
							startInfo.FileName = cmd.FilePath;
							startInfo.Arguments = cmd.Arguments;
						}
						catch
						{
							startInfo.FileName = p.GetString("FILE");
							startInfo.Arguments = null;
						}

						return System.Diagnostics.Process.Start(startInfo);
					}
					
					throw;
				}
			}
			catch (System.ComponentModel.Win32Exception e)
			{
				// Start failures reported by the OS keep their message in the activity error; any
				// other failure gets the generic cannot-create-process error.
				throw new ActivityException(RunError.System, R.ErrorRunCannotCreateProcess_f, e.Message);
			}
			catch
			{
				throw new ActivityException(RunError.System, R.ErrorRunCannotCreateProcess);
			}
		}
		
       	/// <summary>
       	/// Trims and drops at most one leading and one trailing double quote, each independently,
       	/// so "a b" gives a b and "a b also gives a b. A lone quote makes length 1 - 1 - 1 = -1,
       	/// which Math.Max clamps to 0, giving an empty string instead of an exception.
       	/// </summary>
       	private static string Unquote(string command)
       	{
       		command = command.Trim();
       		var index = 0;
       		var length = command.Length;
			
       		if (command.StartsWith("\""))
       		{
       			index++;
       			length--;
       		}
       		
       		if (command.EndsWith("\"")) length --;
       			
			
       		return command.Substring(index, Math.Max(0, length));
       	}

		/// <summary>
		/// True when the command holds a placeholder %1 to %9 or %L; IgnoreCase also accepts %l.
		/// </summary>
		private static bool AnyParameters(string command)
		{
			return System.Text.RegularExpressions.Regex.IsMatch(command, "%[1-9L]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
		}
		
		/// <summary>
		/// Substitutes parameter for one placeholder only: the first of %1..%9, %L in that list
		/// order, not text order, and then returns. With an empty parameter and a quoted
		/// placeholder, the quotes go too (four characters), so "%1" leaves no empty argument. When
		/// both are quoted, parameter loses its own quotes: app.exe "%1" with "C:\a b.txt" gives
		/// app.exe "C:\a b.txt".
		/// </summary>
		private static string ReplaceParameter(string command, string parameter)
		{
			command = command.Trim();
			parameter = parameter.Trim();
			
			var parameters = new []{"%1","%2","%3","%4","%5","%6","%7","%8","%9","%L"};

			int index;
			
			foreach (var p in parameters)
			{
				if ((index = command.IndexOf(p, StringComparison.InvariantCultureIgnoreCase)) >= 0)
				{
					if (string.IsNullOrEmpty(parameter) && command.IndexOf("\"" + p + "\"") == index -1)
					{
						command = command.Remove(index -1, 4);
					}
					else
					{
						if (!string.IsNullOrEmpty(parameter) && parameter.StartsWith("\"") && parameter.EndsWith("\"") && command.IndexOf("\"" + p + "\"") == index -1)
							parameter = parameter.Substring(1, Math.Max(parameter.Length - 2, 0));

						command = command.Remove(index, 2);
						command = command.Insert(index, parameter);
					}
					
					return command;
				}
			}
			
			return command;
		}
		
		/// <summary>
		/// Looks up the App Paths entry named commandLine under the local machine, then the current
		/// user, and returns its default value only if that names an existing file; lookup errors
		/// count as not found.
		/// </summary>
		protected static string FindAppByRegistry(string commandLine, string workingDirectory)
		{
			//HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths
			
			var subKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + commandLine;
			
			string path;
			
			try
			{
				path = Registry.LocalMachine.GetDefaultValue(subKey) as string;
				
				if (path != null && File.Exists(path))
					return path;
			}
			catch
			{
			}
			
			try
			{
				path = Registry.CurrentUser.GetDefaultValue(subKey) as string;

				if (path != null && File.Exists(path))
					return path;
			}
			catch
			{
			}

			return null;
		}
		
		/// <summary>
		/// Rooted paths are accepted only if the file exists. Relative names are tried against each
		/// PATH entry in order and then against workingDirectory last, so a same-named file on PATH
		/// wins; entries Path.Combine rejects are skipped.
		/// </summary>
		protected static string FindAppByPath(string commandLine, string workingDirectory)
		{
			if (IsPathRooted(commandLine))
			{
				return File.Exists(commandLine) ? commandLine : null;
			}
			else
			{
				var paths = new List<string>();
				
				paths.AddRange((Environment.GetEnvironmentVariable("PATH")??string.Empty).Split(new []{";"}, StringSplitOptions.RemoveEmptyEntries));
				
				if (workingDirectory != null)
					paths.Add(workingDirectory);
				
				string combinedPath;
				
				foreach (var path in paths)
				{
					try
					{
						combinedPath = Path.Combine(path, commandLine);
						
						if (File.Exists(combinedPath))
							return combinedPath;
					}
					catch
					{
					}
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// PATH and the working directory are searched before the App Paths registry; null when
		/// neither finds an existing file.
		/// </summary>
		protected static string GetExecutablePath(string commandLine, string workingDirectory)
		{
			string tryPath;
			
			if ((tryPath = FindAppByPath(commandLine, workingDirectory)) != null)
				return tryPath;
			else if ((tryPath = FindAppByRegistry(commandLine, workingDirectory)) != null)
				return tryPath;
			
			return null;
		}
		
		/// <summary>
		/// Builds the command that opens document with its associated program, trying in turn: the
		/// HTML open command for http and https URLs (directly or via the ProgID .html names), the
		/// Folder open command for directories, the extension's own open command, the open command
		/// of the ProgID the extension maps to, and finally FindExecutable. Throws CannotFindFile
		/// when all fail; the document then replaces the first placeholder or is appended.
		/// </summary>
		protected static string GetDocumentCommandLine(string document, string workingDirectory)
		{
			string result = null;
			string internalExtension = null;
			
			document = Unquote(document.Trim());
			
			string ext;
			
			// Each later lookup requires result to still be null, so a URL handler found here
			// skips all of them.
			if (document.StartsWith("http:") || document.StartsWith("https:")) //URL
			{
				ext = RegistryKeyExtensions.GetDefaultValue(Registry.ClassesRoot, ".html\\shell\\open\\command") as string;
				
				if (ext != null)
				{
					result = ext;
				}
				else
				{
					ext = RegistryKeyExtensions.GetDefaultValue(Registry.ClassesRoot, ".html") as string;
					
					if (ext != null)
					{
						if ((ext = RegistryKeyExtensions.GetDefaultValue(Registry.ClassesRoot, ext + "\\shell\\open\\command") as string) != null)
							result = ext;
					}
				}
			}
			
			if (result == null && Directory.Exists(document)) //Folder
			{
				ext = RegistryKeyExtensions.GetDefaultValue(Registry.ClassesRoot, "Folder\\shell\\open\\command") as string;
				
				if (ext != null)
					result = ext;
			}
			
			//User the file extension system to locate the stuff we want
			
			string extension = null;
			
			try
			{
				extension = Path.GetExtension(document);
			}
			catch {}
			
			string keyPath;
			
			if (result == null && !string.IsNullOrEmpty(extension))
			{
				//CASE 1: Extension's default handler is explicit
				keyPath = extension + "\\shell\\open\\command";
				ext = RegistryKeyExtensions.GetDefaultValue(Registry.ClassesRoot, keyPath) as string;
				
				if (ext != null)
				{
					result = ext;
				}
				else
				{
					//Case 2: Extension is mapped to an internal document type
					keyPath = extension;
					// The extension's default value is kept in internalExtension because it also
					// decides, further down, whether the document is inserted with quotes.
					internalExtension = RegistryKeyExtensions.GetDefaultValue(Registry.ClassesRoot, keyPath) as string;

					if (internalExtension != null)
					{
						keyPath = internalExtension + "\\shell\\open\\command";

						ext = RegistryKeyExtensions.GetDefaultValue(Registry.ClassesRoot, keyPath) as string;

						if (ext != null)
						{
							result = ext;
						}
					}
				}
			}
			
			//Case 3: Windows knows how to handle it (likely a shell association)
			if (result == null)
			{
				// A 1024-character buffer receives the executable path; a failed lookup leaves
				// result null and leads to the CannotFindFile error below.
				StringBuilder sb = new StringBuilder(1024);

				var error = (long)FindExecutable(document, workingDirectory, sb);

				if (error > 32 && sb.Length > 0) //If the function fails error code, and sb is never filled
				{
					result = sb.ToString();
				}
			}
			
			if (string.IsNullOrEmpty(result))
				throw new ActivityException(RunError.CannotFindFile, R.ErrorRunCannotFindFile);
			
			// Variables such as %SystemRoot% in registry commands are expanded first; unknown
			// names like %1 are left as they are, so the placeholders survive for replacement.
			result = Environment.ExpandEnvironmentVariables(result);
			
			int index;
			string tag;
			
			// For commands naming certain programs, one switch is removed from the registered
			// command, matched ignoring case; only its first occurrence goes.
			if (result.IndexOf("winword", StringComparison.InvariantCultureIgnoreCase) > 0)
			{
				tag = "/n";
				
				if ((index = result.IndexOf(tag, StringComparison.InvariantCultureIgnoreCase)) > -1)
					result = result.Remove(index, tag.Length);
			}
			
			if (result.IndexOf("msaccess", StringComparison.InvariantCultureIgnoreCase) > 0)
			{
				tag = "/nostartup";
				
				if ((index = result.IndexOf(tag, StringComparison.InvariantCultureIgnoreCase)) > -1)
					result = result.Remove(index, tag.Length);
			}
			
			if (result.IndexOf("excel", StringComparison.InvariantCultureIgnoreCase) > 0)
			{
				tag = "/e";
				
				if ((index = result.IndexOf(tag, StringComparison.InvariantCultureIgnoreCase)) > -1)
					result = result.Remove(index, tag.Length);
			}
				
			if (result.IndexOf("hypertrm.exe", StringComparison.InvariantCultureIgnoreCase) == 0)
			{
				if (result.IndexOf("\"") == 0 && result.IndexOf(" ") > 0)
					result = "\"" + result + "\"";
			}
				
			string fileTag;
			// Documents whose extension maps to InternetShortcut are inserted without quotes; all
			// others are wrapped in quotes after existing ones are trimmed, so a path with spaces
			// stays one argument.
			if (string.Equals(internalExtension, "InternetShortcut", StringComparison.InvariantCultureIgnoreCase))
			{
				fileTag = "" + document.Trim('"');
			}
			else
			{
				fileTag = '"' + document.Trim('"') + '"';
			}
			
			// With no placeholder the document is appended. Otherwise the first placeholder gets
			// the document and the loop blanks every remaining one: app.exe "%1" %2 with
			// C:\d\f.txt gives app.exe "C:\d\f.txt" plus a trailing space.
			if (!AnyParameters(result))
			{
				result = result + " " + fileTag;
			}
			else
			{
				result = ReplaceParameter(result, fileTag);

				while (AnyParameters(result))
					result = ReplaceParameter(result, "");
			}
			
			return result;
		}
		
		/// <summary>
		/// Any exception from Path.IsPathRooted is reported as not rooted, so callers treat the
		/// text as a relative name and search for it.
		/// </summary>
		protected static bool IsPathRooted(string path)
		{
			try
			{
				return Path.IsPathRooted(path);
			}
			catch
			{
				return false;
			}
		}
		
		/// <summary>
		/// Splits commandLine into an existing file to start plus arguments. It first tries the
		/// leading token with .exe, .bat, .com and .cmd appended. Next it cuts the line after the
		/// first executable-looking extension, then retries the token. Unless runAsDocument is set,
		/// it finally resolves the line through its file association. The result must exist as a
		/// file, except URLs in document mode.
		/// </summary>
		protected ProcessStartInfo CreateProcessStartInfo(string commandLine, string workingDirectory, bool runAsConsole, bool runAsDocument)
		{
			commandLine = commandLine.Trim();
			
			if (string.IsNullOrWhiteSpace(Unquote(commandLine)))
				throw new ActivityException(RunError.CannotFindFile, R.ErrorRunCannotFindFile);

			ProcessStartInfo startInfo;
			
			string path = null;
			string arguments = null;
			
			int pathStart = 0, pathEnd;
			
			// An opening quote ends at the next quote, so "C:\My Apps\x" -a yields C:\My Apps\x;
			// an unclosed quote or a line without spaces runs to the end.
			if (commandLine.StartsWith("\""))
			{
				pathStart ++;
				pathEnd = commandLine.IndexOf("\"", pathStart);
				
				if (pathEnd < 0) pathEnd = commandLine.Length;
			}
			else
			{
				pathEnd = commandLine.IndexOf(" ", pathStart);
				
				if (pathEnd < 0) pathEnd = commandLine.Length;
			}
			
			string filePath = commandLine.Substring(pathStart, pathEnd - pathStart);
			
			string[] extensions = {".exe", ".bat", ".com", ".cmd"};

			string gottenPath = null;

            // Extensions are appended without checking the token, so a token already ending in
            // .exe is tried as name.exe.exe and is left to the pattern match below.
            foreach (var extension in extensions)
            {
                if ((gottenPath = GetExecutablePath(filePath + extension, workingDirectory)) != null)
                {
                    break;
                }
            }

			if (gottenPath != null)
			{
				path = gottenPath;
				// Arguments start just past the closing quote or separating space and are trimmed;
				// "C:\a b\x" -q gives -q.
				arguments = pathEnd + 1 < commandLine.Length ? commandLine.Substring(pathEnd + 1).Trim() : string.Empty;
			}
			else
			{
				//try to figure out what the executable/document path is from the passed commandline ending with .exe .dll .com .bat .cmd
				
				Match match = Regex.Match(commandLine, @"\.((exe( |""|$))|(dll( |""|$))|(?:cmd(?: |""|$))|(com( |""|$))|(bat( |""|$)))(?<!\|.*)", RegexOptions.IgnoreCase);
				
				var unquoted = Unquote(commandLine);
				
				// Dot-com host names would look like a .com program, so URLs are matched again
				// without that extension.
				if (unquoted.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) ||
				    unquoted.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
				{
					//.com appears a lot in URL's - leave it out for them
					match = Regex.Match(commandLine, @"\.((exe( |""|$))|(dll( |""|$))|(?:cmd(?: |""|$))|(bat( |""|$)))(?<!\|.*)", RegexOptions.IgnoreCase);
				}
				
				// The pattern needs the extension to be followed by a space, a quote or the end of
				// line, and the lookbehind rejects any match preceded by a |, so text after a pipe
				// is never taken as the program. The path is everything through the match,
				// unquoted: "C:\Program Files\a.exe" -x gives C:\Program Files\a.exe and arguments
				// -x.
				if (match.Success)
				{
					path = Unquote(commandLine.Substring(0, match.Index + match.Length));
					arguments = commandLine.Substring(match.Index + match.Length).Trim();

					// A relative match is resolved through PATH, the working directory and App
					// Paths; otherwise it stays relative and must exist under the current
					// directory at the final check.
					if (!IsPathRooted(path))
					{
						var combinedPath = GetExecutablePath(path, workingDirectory);
						
						if (combinedPath != null)
							path = combinedPath;
					}
				}
				else
				{
					//try again for executables (without extensions)
					
					pathStart = 0;
					
					if (commandLine.StartsWith("\""))
					{
						pathStart ++;
						pathEnd = commandLine.IndexOf("\"", pathStart);
						
						if (pathEnd < 0) pathEnd = commandLine.Length;
					}
					else
					{
						pathEnd = commandLine.IndexOf(" ", pathStart);
						
						if (pathEnd < 0) pathEnd = commandLine.Length;
					}
					
					filePath = commandLine.Substring(pathStart, pathEnd - pathStart);
					
					gottenPath = null;

                    foreach (var extension in extensions)
                    {
                        if ((gottenPath = GetExecutablePath(filePath + extension, workingDirectory)) != null)
                        {
                            break;
                        }
                    }

					if (gottenPath != null)
					{
						path = gottenPath;
						arguments = pathEnd + 1 < commandLine.Length ? commandLine.Substring(pathEnd + 1).Trim() : string.Empty;
					}
					else
					{
						//incase its some sort of internal windows shell ray.
						if (!runAsDocument)
						{
							// The association's command is split at its first executable-looking
							// extension; without one, the whole command becomes the path and must
							// pass the existence check below.
							var documentCommand = GetDocumentCommandLine(commandLine, workingDirectory);
							
							match = Regex.Match(documentCommand, @"\.((exe( |""|$))|(dll( |""|$))|(?:cmd(?: |""|$))|(com( |""|$))|(bat( |""|$)))", RegexOptions.IgnoreCase);
							
							if (match.Success)
							{
								path = Unquote(documentCommand.Substring(0, match.Index + match.Length));
								arguments = documentCommand.Substring(match.Index + match.Length).Trim();
							}
							else
							{
								path = documentCommand;
								arguments = null;	
							}
						}
						else
						{
							// ExecuteStep sets document mode only for non-console runs, so
							// UseShellExecute is true here and a URL is returned at once for the
							// shell to open, with no existence check.
							path = Unquote(commandLine);
							arguments = null;
							
							if (path.StartsWith("http://", StringComparison.InvariantCultureIgnoreCase) ||
							    path.StartsWith("https://", StringComparison.InvariantCultureIgnoreCase))
							{
								startInfo = new ProcessStartInfo();
								startInfo.FileName = path;
								startInfo.Arguments = arguments;
								startInfo.WorkingDirectory = workingDirectory;
								startInfo.UseShellExecute = !runAsConsole; //Required to be false for Windows 8+ Store Apps (metro apps) to display on the screen
								
								return startInfo;
							}
						}
					}
				}
			}
			
			// Every non-URL path must name an existing file, so nothing is started for an empty or
			// missing path.
			if (string.IsNullOrWhiteSpace(Unquote(path)) || !File.Exists(path))
				throw new ActivityException(RunError.CannotFindFile, R.ErrorRunCannotFindFile);
			
			//Want to UseShellExecute to resolve issues around SysTray icons and Powerpoint?
			startInfo = new ProcessStartInfo();
			// ExecuteStep asks for stream redirection only on console runs, where UseShellExecute
			// is false, because .NET redirects only without the shell.
			startInfo.FileName = path;
			startInfo.Arguments = arguments;
			startInfo.WorkingDirectory = workingDirectory;
			startInfo.UseShellExecute = !runAsConsole; //Required to be false for Windows 8+ Store Apps (metro apps) to display on the screen
			
			return startInfo;
		}

		/// <summary>
		/// Waits and gathers results only when WAITFORINPUT (default true) or WAITFOREND is set.
		/// Window lookup is skipped for console runs, leaving handle zero and class and title null.
		/// Exit code and captured output are collected only when waiting for the end.
		/// </summary>
		protected override void ExecuteStep(ExecuteArgs args)
		{
			var p = args.Parameters;

			var file = p.GetString("FILE", false);
			var windowMode = p.GetString("WINDOWSTARTUP").GetFromParameter<WindowStateType>();
			var outputVar = p.GetString("OUTPUTVARIABLE", null);
			var stdoutFile = p.GetString("OUTPUTFILE", null);
			var errorVar = p.GetString("ERRORVARIABLE", null);
			var stderrFile = p.GetString("ERRORFILE", null);
			var dos = p.GetBoolean("DOS");
			// Output is captured only for console runs and only when a variable or file will
			// receive it.
			var redirectStdout = dos && (stdoutFile != null || outputVar != null);
			var redirectStderr = dos && (stderrFile != null || errorVar != null);
			var pidVar = GetVariable(p, "PROCESSIDVARIABLE");

			string hwndVar = null;
			string windowClassVar = null;
			string windowTitleVar = null;
			string resultDataSet = null;
			
			string resultVar = null;
			
			var waitForInput = p.GetBoolean("WAITFORINPUT", true);
			var waitForExit = p.GetBoolean("WAITFOREND");
			
			hwndVar = GetVariable(p, "WINDOWHANDLEVARIABLE");
			windowClassVar = GetVariable(p, "WINDOWCLASSVARIABLE");
			windowTitleVar = GetVariable(p, "WINDOWTITLEVARIABLE");
			resultDataSet = p.GetString("RESULTDATASET", null);
			
			if (waitForExit) //only fetch if we need to
				resultVar = GetVariable(p, "RESULTVARIABLE");
			
			// Document mode is never used for console runs; StartOrGetExistingProcess derives the
			// same flag from ASEXPLORER.
			var asExplorer = !dos && p.GetBoolean("ASEXPLORER");
			
			var startInfo = CreateProcessStartInfo(file, p.GetString("DEFAULTFOLDER"), dos, asExplorer);
			
			startInfo.WindowStyle = GetProcessWindowStyle(windowMode);
			startInfo.RedirectStandardOutput = redirectStdout;
			startInfo.RedirectStandardError = redirectStderr;
			
			Progress = 25;
			var proc = StartOrGetExistingProcess(startInfo, p, dos);
			
			// Process.Start can return null when no new process was started; the step then reports
			// -1 as the process id and skips the window and exit waits.
			int procId = proc != null ? proc.Id : -1;
			
			if (pidVar != null)
				UpdateVariable(pidVar, procId);
			
			var hwnd = IntPtr.Zero;
			int? exitCode = null;
			string windowClass = null;
			string windowTitle = null;
			string stdout = null;
			string stderr = null;
			System.Threading.Tasks.Task<string> stdoutRead = null;
			System.Threading.Tasks.Task<string> stderrRead = null;
			
			if (waitForExit || waitForInput)
			{
				if (!dos)
				{
					Progress = 35;
					//wait until the program is actually loaded (or not console app wait until it could be loaded)...

					Log(R.ActivityRunningRunWaitingIdle);
					
					try
					{
						if (proc != null)
						{
							hwnd = proc.MainWindowHandle;

							if (hwnd == IntPtr.Zero)
							{
								try
								{
									// Waits in 500 ms slices until the process is idle or the task
									// aborts, with no overall limit; progress climbs by 2 from 35
									// and stops at 85. WaitForInputIdle throws for processes
									// without a message loop, which the catch below absorbs.
									while (!IsTaskAborting)
									{
										if (this.Progress < 85)
											this.Progress += 2;

										if (proc.WaitForInputIdle(500))
										{
											break;
										}
									}

									if (hwndVar != null || windowClassVar != null || windowTitleVar != null || resultDataSet != null) //only time-intensive wait to get the window or results
									{
										var stopwatch = Stopwatch.StartNew();

										while (hwnd == IntPtr.Zero && stopwatch.Elapsed < TimeSpan.FromSeconds(2) && !IsTaskAborting)
										{
											if (this.Progress < 85)
												this.Progress += 2;

											hwnd = proc.MainWindowHandle;
											Thread.Sleep(100);
										}
									}
								}
								catch
								{
								}
							}
						}
						else
						{
							hwnd = IntPtr.Zero;
						}
					}
					catch
					{
						hwnd = IntPtr.Zero;
					}

					if (IsTaskAborting)
						throw new AmAbortException();

					// The handle reported is the one GetProcessHwnd returns, replacing any found
					// above. Focus moves only for Normal and Maximized starts, so hidden and
					// minimized windows stay in the background.
					Muffle(delegate
					{
						if (proc != null)
						{
							if ((hwnd = GetProcessHwnd(proc, startInfo.FileName)) != IntPtr.Zero)
							{
								try
								{
									if (windowMode == WindowStateType.Normal || windowMode == WindowStateType.Maximized)
                                        Windows.SetForegroundWindow(hwnd);
								}
								catch
								{
								}

                                windowClass = Windows.GetWindowClassW(hwnd);
                                windowTitle = Windows.GetWindowTextW(hwnd);
							}
						}
					});
				}
				
				Progress = 50;
				
				// Without TERMINATEAFTERTIMEOUT the wait ends only on exit or abort. Any scale
				// other than hours, minutes or milliseconds means seconds, so length 90 with
				// Minutes allows 90 minutes before the kill.
				var timeout = TimeSpan.MaxValue;
				
				if (p.GetBoolean("TERMINATEAFTERTIMEOUT"))
				{
					var timeoutLength = p.GetInt("TERMINATEAFTERTIMEOUTLENGTH");
					
					switch (p.GetString("TERMINATEAFTERTIMEOUTSCALE").GetFromParameter<TimeScaleType>())
					{
						case TimeScaleType.Hours:
							timeout = TimeSpan.FromHours(timeoutLength);
							break;
						case TimeScaleType.Minutes:
							timeout = TimeSpan.FromMinutes(timeoutLength);
							break;
						case TimeScaleType.Milliseconds:
							timeout = TimeSpan.FromMilliseconds(timeoutLength);
							break;
						default:
							timeout = TimeSpan.FromSeconds(timeoutLength);
							break;
					}
				}

				try
				{
					if (proc != null && waitForExit)
					{
						Log(R.ActivityRunningRunWaitingComplete);
						
						// Each pass of the delegate below checks for abort, calls PumpMessages,
						// raises progress toward 85 and waits up to 100 ms for exit;
						// TimeoutExceeded is read afterwards to decide on a kill.
						var r = new TimeConstrainedRepeater(TimeSpan.FromMilliseconds(250), timeout);
					
						Muffle(delegate
						{
							// Both streams are drained to the end while the wait below runs, because
							// a child blocked on a full output pipe never exits, and a child that
							// keeps its output open must still meet the time limit and the abort.
							if (redirectStdout)
								stdoutRead = proc.StandardOutput.ReadToEndAsync();

							if (redirectStderr)
								stderrRead = proc.StandardError.ReadToEndAsync();
						});

						r.DoWhile(delegate
						{
							if (IsTaskAborting)
								throw new AmAbortException();
							
							PumpMessages();

							if (Progress < 85)
								Progress += 1;

							return proc.WaitForExit(100);
						}, false);

						Muffle(delegate
						{
							// The kill happens only when the limit was reached and the process is
							// still alive, so a process that ended on its own keeps its own exit
							// code.
							if (r.TimeoutExceeded && !proc.HasExited)
							{
								proc.Kill();
								Log(R.ActivityRunningRunTerminatedTimeout);

								//wait after sending the kill so we can get the exit code

								r = new TimeConstrainedRepeater(TimeSpan.FromMilliseconds(250));

								r.DoWhile(delegate { if (IsTaskAborting) throw new AmAbortException(); return proc.WaitForExit(100);}, false);
							}
						});

						Muffle(delegate
						{
							// exitCode is assigned only here, so it stays null whenever the step
							// did not wait for the end.
							if (proc != null) exitCode = proc.ExitCode;
						});

						Muffle(delegate
						{
							// Result blocks until the read reaches end of stream; a task is null
							// when its stream was not redirected, leaving the text null.
							stdout = stdoutRead?.Result;
							stderr = stderrRead?.Result;
						});
					}
				}
				catch (Exception e) when (!(e is AmAbortException))
				{
					// Abort exceptions pass through unchanged; anything else becomes a System
					// activity error carrying the original message.
					throw new ActivityException(RunError.System, e.Message);
				}
			}
			
			Progress = 90;
			
			if (waitForExit || waitForInput)
			{
				// stdout is non-null only after a console run with redirection waited for exit, so
				// only then does output reach the variable and file.
				if (stdout != null)
				{
					if (outputVar != null)
						UpdateVariable(outputVar, stdout);

					if (stdoutFile != null)
					{
						// Without the overwrite flag an existing file stops the step with
						// FileExists before anything is written; with it, StreamWriter replaces
						// the file's content.
						if (!p.GetBoolean("OVERWRITEOUTPUTFILE") && System.IO.File.Exists(stdoutFile))
							throw new ActivityException(RunError.FileExists, R.ErrorRunFileAlreadyExists_f, stdoutFile);

						Muffle(delegate
						{
							try
							{
								using (var sw = new StreamWriter(stdoutFile))
								{
									sw.Write(stdout);
								}
							}
							catch
							{
								throw new ActivityException(RunError.FileCouldNotBeOpened, R.ErrorRunFileCannotBeCreated_f, stdoutFile);
							}
						});
					}
				}

				// Standard error follows the same rules, with its own variable, file and overwrite
				// flag.
				if (stderr != null)
				{
					if (errorVar != null) 
						UpdateVariable(errorVar, stderr);

					if (stderrFile != null)
					{
						if (!p.GetBoolean("OVERWRITEERRORFILE") && System.IO.File.Exists(stderrFile))
							throw new ActivityException(RunError.FileExists, R.ErrorRunFileAlreadyExists_f, stderrFile);

						Muffle(delegate
						{
							try
							{
								using (var sw = new StreamWriter(stderrFile))
								{
									sw.Write(stderr);
								}
							}
							catch
							{
								throw new ActivityException(RunError.FileCouldNotBeOpened, R.ErrorRunFileCannotBeCreated_f, stderrFile);
							}
						});
					}
				}
				
				// resultVar is looked up only when waiting for the end, and receives null when no
				// exit code was read.
				if (resultVar != null)
					UpdateVariable(resultVar, exitCode);
			}

			// Window results are written even when no wait happened; the handle is then zero and
			// class and title null.
			if (hwndVar != null)
				UpdateVariable(hwndVar, hwnd);
			
			if (windowClassVar != null)
				UpdateVariable(windowClassVar, windowClass);
			
			if (windowTitleVar != null)
				UpdateVariable(windowTitleVar, windowTitle);
			
			if (resultDataSet != null)
			{
				// One row holding title, class, handle, process id (-1 if none) and exit code, in
				// that column order.
				var ds = new DataSet(new []{"Title", "Class", "Handle", "ProcessID", "ReturnCode"});
				
				ds.Rows.Add(ds.CreateRow(new object[] {windowTitle, windowClass, hwnd, procId, exitCode}));
				
				CreateDataset(resultDataSet, ds);
			}
		}
	}
}
