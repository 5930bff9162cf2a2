/*
 * Starts Windows processes under a token other than this process's, and reports whether the
 * current user or a process is elevated. Both launch methods follow one path. They get a source
 * token, either from the shell window's process or from the active console session's user, and
 * duplicate it as a primary token. They then build a STARTUPINFO for the interactive desktop and a
 * Unicode environment block, create the process and return its id once its handles are closed.
 * Each handle opened on the way is closed in a finally block through closeHandle, whatever the
 * outcome.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace VelbeDor.Updater.Utils
{
    /// <summary>
    /// Starts a process with another token than this process's: the desktop shell's (so that an
    /// elevated updater starts it without elevation), or the console user's (from a service).
    /// Both return the new process id, or a negative number when Windows refuses or the calls are
    /// not there; callers then fall back to Process.Start.
    /// </summary>
    internal class ProcessLauncher
    {
        internal static bool IsCurrentUserElevated()
        {
            // Checks whether the identity of the current token belongs to the built-in
            // Administrators role.
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            {
                return new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Administrator);
            }
        }

        /// <summary>
        /// False where the process token cannot be read, as under Mono.
        /// </summary>
        internal static bool isProcessElevated(IntPtr processHandle)
        {
            // Starts at zero so the finally block skips closing when OpenProcessToken never opened
            // a token.
            IntPtr token = IntPtr.Zero;
            try
            {
                int elevation, size;
                // The conditions short-circuit: the token is queried only once it is open, and a
                // nonzero TokenElevation value means elevated; any failed call yields false.
                return OpenProcessToken(processHandle, TOKEN_QUERY, out token)
                    && GetTokenInformation(token, TokenElevation, out elevation, sizeof(int), out size)
                    && elevation != 0;
            }
            catch (Exception)
            {
                // A missing native library or entry point lands here, which gives the Mono case
                // its false result.
                return false;
            }
            finally
            {
                closeHandle(token);
            }
        }

        internal int LaunchProcessNotElevated(string path, IEnumerator environment, string workingDirectory, bool visible)
        {
            // All three start at zero so the finally block closes only what was actually opened,
            // in reverse order of opening.
            IntPtr shell = IntPtr.Zero, shellToken = IntPtr.Zero, token = IntPtr.Zero;
            try
            {
                uint shellPid;
                // The process that owns the shell window supplies the token; an id of 0 means no
                // owning process was found.
                GetWindowThreadProcessId(GetShellWindow(), out shellPid);
                // Each step runs only if the one before it succeeded, and shell is assigned inside
                // the condition so the finally block can close it. Duplication turns the shell's
                // token into a primary token, which process creation needs.
                if (shellPid == 0
                    || (shell = OpenProcess(PROCESS_QUERY_INFORMATION, false, shellPid)) == IntPtr.Zero
                    || !OpenProcessToken(shell, TOKEN_DUPLICATE, out shellToken)
                    || !DuplicateTokenEx(shellToken, TOKEN_ALL_ACCESS, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out token))
                {
                    return -1;
                }
                STARTUPINFO si = startupInfo(visible);
                PROCESS_INFORMATION pi;
                if (!CreateProcessWithTokenW(token, 0, path, null, CREATE_UNICODE_ENVIRONMENT, environmentBlock(environment), workingDirectory, ref si, out pi))
                {
                    // The Windows error code is negated so a failure reads as a negative number;
                    // for example, error 5 returns -5.
                    return -Marshal.GetLastWin32Error();
                }
                return processId(pi);
            }
            catch (Exception)
            {
                return -1;
            }
            finally
            {
                closeHandle(token);
                closeHandle(shellToken);
                closeHandle(shell);
            }
        }

        internal int StartProcessAsCurrentUser(string path, IEnumerator environment, string arguments, string workingDirectory, bool visible)
        {
            IntPtr userToken = IntPtr.Zero, token = IntPtr.Zero;
            try
            {
                // Takes the token of the user signed in at the console session and duplicates it
                // as a primary token for CreateProcessAsUser.
                if (!WTSQueryUserToken(WTSGetActiveConsoleSessionId(), out userToken)
                    || !DuplicateTokenEx(userToken, TOKEN_ALL_ACCESS, IntPtr.Zero, SecurityImpersonation, TokenPrimary, out token))
                {
                    return -1;
                }
                STARTUPINFO si = startupInfo(visible);
                PROCESS_INFORMATION pi;
                // The path is quoted so spaces do not split the program name, and arguments are
                // appended as given; C:\Program Files\a.exe with -x gives "C:\Program Files\a.exe"
                // -x. Because the application argument is null, Windows reads the program from
                // this line.
                string commandLine = "\"" + path + "\"" + (string.IsNullOrEmpty(arguments) ? "" : " " + arguments);
                if (!CreateProcessAsUser(token, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, CREATE_UNICODE_ENVIRONMENT, environmentBlock(environment), workingDirectory, ref si, out pi))
                {
                    return -Marshal.GetLastWin32Error();
                }
                return processId(pi);
            }
            catch (Exception)
            {
                return -1;
            }
            finally
            {
                closeHandle(token);
                closeHandle(userToken);
            }
        }

        private static STARTUPINFO startupInfo(bool visible)
        {
            // cb must hold the structure's size, winsta0\default is the interactive desktop, and
            // STARTF_USESHOWWINDOW makes wShowWindow take effect.
            return new STARTUPINFO
            {
                cb = Marshal.SizeOf(typeof(STARTUPINFO)),
                lpDesktop = @"winsta0\default",
                dwFlags = STARTF_USESHOWWINDOW,
                wShowWindow = (short)(visible ? SW_SHOW : SW_HIDE)
            };
        }

        /// <summary>
        /// The entries of a StringDictionary enumerator as a Unicode environment block.
        /// </summary>
        private static string environmentBlock(IEnumerator environment)
        {
            var sb = new StringBuilder();
            // A null enumerator yields a block holding only the final terminator.
            while (environment != null && environment.MoveNext())
            {
                var entry = (DictionaryEntry)environment.Current;
                // Example: entries PATH=C:\x and TEMP=C:\t give PATH=C:\x\0TEMP=C:\t\0 before the
                // final terminator.
                sb.Append(entry.Key).Append('=').Append(entry.Value).Append('\0');
            }
            // The extra null ends the block; the string is passed as UTF-16, as
            // CREATE_UNICODE_ENVIRONMENT tells Windows to expect.
            return sb.Append('\0').ToString();
        }

        private static int processId(PROCESS_INFORMATION pi)
        {
            // Both handles are closed here, so callers keep only the id and must look the process
            // up again to watch it.
            closeHandle(pi.hThread);
            closeHandle(pi.hProcess);
            return pi.dwProcessId;
        }

        private static void closeHandle(IntPtr handle)
        {
            try
            {
                // Zero handles are skipped and any failure is swallowed, so cleanup in a finally
                // block cannot replace a method's result with an exception.
                if (handle != IntPtr.Zero) CloseHandle(handle);
            }
            catch (Exception)
            {
            }
        }

        private const uint TOKEN_QUERY = 0x0008, TOKEN_DUPLICATE = 0x0002, TOKEN_ALL_ACCESS = 0xF01FF, PROCESS_QUERY_INFORMATION = 0x0400;
        private const uint CREATE_UNICODE_ENVIRONMENT = 0x00000400, STARTF_USESHOWWINDOW = 0x00000001;
        private const int SecurityImpersonation = 2, TokenPrimary = 1, TokenElevation = 20, SW_HIDE = 0, SW_SHOW = 5;

        /// <summary>
        /// Fields keep the native order because Windows reads the structure by reference, and its
        /// strings marshal as UTF-16 to match the wide-character calls.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public uint dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetShellWindow();
        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr OpenProcess(uint access, bool inherit, uint processId);
        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);
        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();
        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(IntPtr process, uint access, out IntPtr token);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool GetTokenInformation(IntPtr token, int infoClass, out int info, int length, out int returnLength);
        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool DuplicateTokenEx(IntPtr token, uint access, IntPtr attributes, int impersonation, int tokenType, out IntPtr newToken);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessWithTokenW(IntPtr token, uint logonFlags, string application, string commandLine, uint creationFlags,
            string environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInfo);
        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string application, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inherit, uint creationFlags, string environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInfo);
    }
}
