/*
 * Decides whether a DLL passes a two-step signature check. AuthenticateDLL first asks Windows
 * WinVerifyTrust, under the generic Authenticode verify action, to accept the file. Only then does
 * it compare the SHA-1 thumbprint of the file's signing certificate, ignoring case, with a fixed
 * list of hashes. VerifyFileTrust builds the native WINTRUST_DATA and WINTRUST_FILE_INFO layouts
 * in unmanaged memory, passes pointers to them, and treats a zero return as success. Its errors
 * become false, while the thumbprint check lets exceptions through.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;

namespace Intel.Cyrator.Security.Authenticode
{
    /// <summary>
    /// A utility class to attempt Authentication of a DLL.
    /// </summary>
    public class Authenticode
    {
        public static bool AuthenticateDLL(string dllPath)
        {
             // The && skips the thumbprint step when WinVerifyTrust rejects a file, so an unsigned
             // file returns false here instead of throwing from CreateFromSignedFile.
             return VerifyFileTrust(dllPath) && VerifyFileSignatureRootHash(dllPath, IntelHash);
        }

        /// <summary>
        /// Field order and types mirror the native WINTRUST_FILE_INFO, and CbStruct must hold the
        /// marshalled size so the API knows the layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct WINTRUST_FILE_INFO : IDisposable
        {
            public uint CbStruct;

            [MarshalAs(UnmanagedType.LPTStr)]
            public string PcwszFilePath;
            public IntPtr HFile;
            public IntPtr PgKnownSubject;
            /// <summary>
            /// Frees the GUID block only when one was allocated; VerifyFileTrust leaves
            /// PgKnownSubject zero, so there is nothing to free there.
            /// </summary>
            public void Dispose()
            {
                if (IntPtr.Zero != PgKnownSubject)
                {
                    Marshal.DestroyStructure(PgKnownSubject, typeof(Guid));
                    Marshal.FreeHGlobal(PgKnownSubject);
                }
            }
        }

        /// <summary>
        /// C# structs are laid out sequentially by default, so field order must match the native
        /// WINTRUST_DATA even without a StructLayout attribute.
        /// </summary>
        struct WINTRUST_DATA : IDisposable
        {
            public uint CbStruct;
            public IntPtr PPolicyCallbackData;
            public IntPtr PSipClientData;
            public uint DwUiChoice;
            public uint FdwRevocationChecks;
            public uint DwUnionChoice;
            public IntPtr PFile;
            public uint DwStateAction;
            public IntPtr HWvtStateData;
            public IntPtr PwszUrlReference;
            public uint DwProvFlags;
            public uint DwUiContext;

            /// <summary>
            /// Flag values are those of the native wintrust header; VerifyFileTrust combines the
            /// first two into DwProvFlags with a bitwise OR.
            /// </summary>
            internal const uint WTD_REVOCATION_CHECK_END_CERT = 0x00000020;
            internal const uint WTD_CACHE_ONLY_URL_RETRIEVAL = 0x00001000;
            internal const uint WTD_STATEACTION_IGNORE = 0x00000000;
            internal const uint WTD_UI_NONE = 2;
            internal const uint WTD_UICONTEXT_EXECUTE = 0;
            internal const uint WTD_CHOICE_FILE = 1;
            internal const uint WTD_REVOKE_NONE = 0;
            
            public void Dispose()
            {
                // We only have to dispose data if we're dealing with files.
                if (WTD_CHOICE_FILE != DwUnionChoice)
                {
                    return;
                }

                var fileInfo = new WINTRUST_FILE_INFO();
                Marshal.PtrToStructure(PFile, fileInfo);
                fileInfo.Dispose();
                Marshal.DestroyStructure(PFile, typeof(WINTRUST_FILE_INFO));
                Marshal.FreeHGlobal(PFile);
            }
        }

        static class NativeMethods
        {
            /// <summary>
            /// Returns 0 when the file passes the requested policy; callers here only test for
            /// zero, not the specific error code.
            /// </summary>
            [DllImport("Wintrust.dll", SetLastError = true, CharSet = CharSet.Auto)]
            internal static extern uint WinVerifyTrust(IntPtr hWnd, IntPtr pgActionID, IntPtr pWVTData);
        }

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("{00aac56b-cd44-11d0-8cc2-00c04fc295ee}");

        /// <summary>
        /// Check if the file signature can be trusted.
        /// </summary>
        /// <param name="fileName">
        /// The path to the file.
        /// </param>
        /// <returns>
        /// This function returns a <see cref="bool"/>. It returns <b>True</b> if the file is trusted, otherwise <b>False</b>.
        /// </returns>
        public static bool VerifyFileTrust(string fileName)
        {
            // This check sits outside the try block, so a null or empty name throws
            // ArgumentException rather than returning false.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException();
            }

            // Expands entries such as %SystemRoot% in the path; other paths pass through
            // unchanged.
            string fullPathToFile = Environment.ExpandEnvironmentVariables(fileName);
            IntPtr pPolicy = IntPtr.Zero;
            IntPtr pTrustData = IntPtr.Zero;
            try
            {
                // Both pointers start as IntPtr.Zero, so if an allocation throws partway, the
                // finally frees only the blocks that were actually allocated before returning
                // false.
                pPolicy = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                pTrustData = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_DATA)));
                var trustDataFileInfo = new WINTRUST_FILE_INFO
                {
                    PcwszFilePath = fullPathToFile,
                    PgKnownSubject = IntPtr.Zero,
                    HFile = IntPtr.Zero,
                    CbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_FILE_INFO))
                };
                var trustData = new WINTRUST_DATA
                {
                    CbStruct = (uint)Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    DwProvFlags = WINTRUST_DATA.WTD_REVOCATION_CHECK_END_CERT | WINTRUST_DATA.WTD_CACHE_ONLY_URL_RETRIEVAL,
                    DwStateAction = WINTRUST_DATA.WTD_STATEACTION_IGNORE,
                    DwUiChoice = WINTRUST_DATA.WTD_UI_NONE,
                    DwUiContext = WINTRUST_DATA.WTD_UICONTEXT_EXECUTE,
                    DwUnionChoice = WINTRUST_DATA.WTD_CHOICE_FILE,
                    FdwRevocationChecks = WINTRUST_DATA.WTD_REVOKE_NONE,
                    HWvtStateData = IntPtr.Zero,
                    PFile = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WINTRUST_FILE_INFO))),
                    PPolicyCallbackData = IntPtr.Zero,
                    PSipClientData = IntPtr.Zero,
                    PwszUrlReference = IntPtr.Zero,
                };
                // PFile is freshly allocated, so there is no old structure to delete;
                // WinVerifyTrust reads the path through this pointer inside trustData.
                Marshal.StructureToPtr(trustDataFileInfo, trustData.PFile, false);
                Marshal.StructureToPtr(WINTRUST_ACTION_GENERIC_VERIFY_V2, pPolicy, true);
                Marshal.StructureToPtr(trustData, pTrustData, true);
                // A null window handle plus WTD_UI_NONE keeps the check silent; any nonzero
                // result, for example for an unsigned file, counts as untrusted.
                return 0 == NativeMethods.WinVerifyTrust(IntPtr.Zero, pPolicy, pTrustData);
            }
            catch (Exception)
            {
                // Interop failures, such as Wintrust.dll failing to load, are reported as an
                // untrusted file instead of propagating.
                return false;
            }
            finally
            {
                if (IntPtr.Zero != pPolicy)
                {
                    Marshal.FreeHGlobal(pPolicy);
                }
                if (IntPtr.Zero != pTrustData)
                {
                    Marshal.FreeHGlobal(pTrustData);
                }
            }
        }

        #region Certificate Info
        /// <summary>
        /// Check if the hash of the file certificate signature can be trusted.
        /// </summary>
        /// <param name="fileName">
        /// The path to the file.
        /// </param>
        /// <param name="hashes">
        /// Valid certificate hashes.
        /// </param>
        /// <returns>
        /// This function returns a <see cref="bool"/>. It returns <b>True</b> if the file is trusted, otherwise <b>False</b>.
        /// </returns>
        public static bool VerifyFileSignatureRootHash(string fileName, string[] hashes)
        {
            // No catch here, so an unsigned or missing file throws from CreateFromSignedFile, and
            // a null hashes array throws as well. An empty array returns false, and thumbprints
            // match regardless of letter case.
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentException();
            }

            // Get certificates of file.
            var cert = X509Certificate.CreateFromSignedFile(fileName);            

            // Check the certificate hash against the trusted hashes.
            return hashes.Select(
                    hash => string.Equals(hash, cert.GetCertHashString(), StringComparison.InvariantCultureIgnoreCase)
                ).Any(valid => valid);
        }

        /// <summary>
        /// Trusted certificate hashes.
        /// </summary>
        public static readonly string[] IntelHash = new string[]{
                                                                    "5710abf3e156bfe90fd5c8e21606788da4d69add",
                                                                };
        #endregion
    }
}
