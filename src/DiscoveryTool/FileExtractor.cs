/*
 * Guards the tool's startup with two checks. One verifies that the folder holding the executable
 * grants access only to the built-in Administrators group. The other runs
 * Authenticode.AuthenticateDLL on the two native DLLs next to the executable that match the
 * process bitness. Main calls the folder check first and then Authenticate, exiting on either
 * failure.
 */
using Intel.Cyrator.Security.Authenticode;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Principal;

namespace DiscoveryTool
{
    internal static class FileExtractor
    {
        public class CertSignException : Exception
        {
            public CertSignException(string message) : base(message) { }
        }

        /// <summary>
        /// Authenticates the extracted DLLs signatures.
        /// Only trusted Intel Certs will pass.  
        /// </summary>
        /// <exception cref="CertSignException">Throw CertSignException if any DLLs fail authentication.</exception>
        public static void Authenticate()
        {
            var appDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The first failing DLL stops the loop, and its bare file name, not the full path,
            // becomes the exception message.
            foreach (var file in Is64Bit() ? X64 : X86)
            {
                var path = Path.Combine(appDirectory, file);
                if(!Authenticode.AuthenticateDLL(path))
                {
                    throw new CertSignException(file);
                }
            }
        }
        #region ExtractSignedDLLs
        private static bool Is64Bit()
        {
            // IntPtr is 8 bytes only in a 64-bit process, so a 32-bit build running on 64-bit
            // Windows checks the x86 DLLs.
            return IntPtr.Size == 8;
        }
        private static readonly string[] X64 = { "HeciWrapper64.dll", "RunAs_x64.dll" };
        private static readonly string[] X86 = { "HeciWrapper32.dll", "RunAs_x86.dll" };
        private static void CopyFromResourceToDisk(string resourceName, string fullPath)
        {
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            using (FileStream file = new FileStream(fullPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(file);
                file.Flush();
            }
        }
        #endregion

        public static bool FolderAdminsAccessOnly(string dirPath)
        {
            DirectoryInfo dInfo = new DirectoryInfo(dirPath);
            DirectorySecurity dSecurity = dInfo.GetAccessControl(AccessControlSections.All);

            var rules = dSecurity.GetAccessRules(true, true, typeof(SecurityIdentifier));
            // Every explicit and inherited rule, allow or deny, must name the Administrators
            // group. One rule for any other account, such as Users, gives false, while a folder
            // with no rules gives true.
            return rules.Cast<AuthorizationRule>().All(rule => ((SecurityIdentifier)rule.IdentityReference).IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid));
        }
    }
}
