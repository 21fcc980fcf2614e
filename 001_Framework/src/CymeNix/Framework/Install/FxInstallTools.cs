/*
 * Installer helpers that work with two built-in Windows groups through P/Invoke into AdvApi32.
 * Each method builds a group SID with AllocateAndInitializeSid from the authority bytes and the
 * two relative ids named in the constants. It then resolves that SID to a localized account name
 * with LookupAccountSid and frees the SID in a finally block. GrantChangePermissionToUsers uses
 * the name to run cacls.exe on a path, while FindAdministratorGroupName returns the name alone.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO.Compression;
using System.ServiceProcess;
using System.Configuration.Install;
using System.Security.Cryptography;

namespace CymeNix.Framework.Install
{
    public class FxInstallTools
    {
        /// <summary>
        /// Mirrors the native enumeration, starting at 1 so the values line up. It is used only as
        /// the out parameter of LookupAccountSid.
        /// </summary>
        private enum SID_NAME_USE
        {
            SidTypeUser = 1,
            SidTypeGroup,
            SidTypeDomain,
            SidTypeAlias,
            SidTypeWellKnownGroup,
            SidTypeDeletedAccount,
            SidTypeInvalid,
            SidTypeUnknown,
            SidTypeComputer
        } ;

        private const uint SECURITY_BUILTIN_DOMAIN_RID	    = 0x00000020;
        private const uint DOMAIN_ALIAS_RID_ADMINISTRATORS	= 0x00000220;
        private const uint DOMAIN_ALIAS_RID_USERS           = 0x00000221;

        /// <summary>
        /// Six-byte identifier authority passed as the first argument to AllocateAndInitializeSid.
        /// </summary>
        private static byte[] SECURITY_NT_AUTHORITY   = { 0, 0, 0, 0, 0, 5 };

        /// <summary>
        /// A non-zero return means success. SetLastError lets Marshal.GetLastWin32Error supply the
        /// failure code.
        /// </summary>
        [DllImport("AdvApi32.dll", SetLastError=true)]
        static extern short AllocateAndInitializeSid(byte[] pIdentifierAuthority, byte nSubAuthorityCount, uint nSubAuthority0, uint nSubAuthority1, uint nSubAuthority2, uint nSubAuthority3, uint nSubAuthority4, uint nSubAuthority5, uint nSubAuthority6, uint nSubAuthority7, out IntPtr pSid);

        [DllImport("AdvApi32.dll")]
        static extern IntPtr FreeSid(IntPtr sid);

        [DllImport("AdvApi32.dll", SetLastError=true)]
        static extern short LookupAccountSid(string systemName, IntPtr sid, StringBuilder name, ref uint cbName, StringBuilder referencedDomainName, ref uint cbReferencedDomainName,out SID_NAME_USE use);

        public static void GrantChangePermissionToUsers(string path)
        {
            IntPtr usersSid;
            // Only the first two sub-authorities are used, and the remaining six are passed as
            // zero.
            byte nSubAuthorityCount = 2;

            // Get SID for builtin users
            short Result = AllocateAndInitializeSid(SECURITY_NT_AUTHORITY, nSubAuthorityCount,
                SECURITY_BUILTIN_DOMAIN_RID, DOMAIN_ALIAS_RID_USERS,
                0, 0, 0, 0, 0, 0, out usersSid);
            if (Result == 0)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            try
            {
                // Lookup main user and domain
                StringBuilder mainName = new StringBuilder(256);
                // The buffer sizes in characters are passed by reference, because the API both
                // reads and updates them.
                uint mainNameCapacity = (uint)mainName.Capacity;
                StringBuilder domainName= new StringBuilder(256);
                uint domainNameCapacity = (uint)domainName.Capacity;
                SID_NAME_USE use;
                // A null system name looks the SID up on the local machine.
                Result = LookupAccountSid(null,usersSid, mainName, ref mainNameCapacity, domainName, ref domainNameCapacity, out use);
                if (Result == 0)
                    throw new Win32Exception(Marshal.GetLastWin32Error());

                // Use Cacls.exe to set builtin users permission to change as requested
                ProcessStartInfo cacls_start = new ProcessStartInfo();
                // Builds the arguments path /t /e /g "domain\name":c. These recurse through
                // subfolders, edit the existing ACL rather than replace it, and grant change
                // access. The path and the account are quoted so that spaces survive.
                cacls_start.Arguments="\""+path+"\" /t /e /g \""+domainName.ToString()+"\\"+mainName.ToString()+"\":c";
                cacls_start.CreateNoWindow = true;
                cacls_start.ErrorDialog = false;
                cacls_start.FileName = "cacls.exe";
                cacls_start.UseShellExecute = false;
                // Redirecting standard error requires UseShellExecute to be false, and the
                // redirected text becomes the exception message.
                cacls_start.RedirectStandardError = true;
                using (Process cacls = Process.Start(cacls_start))
                {
                    // Waits with no timeout. Any non-zero exit code throws with the captured error
                    // output.
                    cacls.WaitForExit();
                    if (cacls.ExitCode != 0)
                        throw new Exception(cacls.StandardError.ReadToEnd());
                }
            }
            finally
            {
                // Frees the SID even when the lookup or cacls throws.
                FreeSid(usersSid);
            }
        }

        public static string FindAdministratorGroupName()
        {
            // Stays empty if the lookup produces no name.
            string retVal = string.Empty;
            IntPtr usersSid;
            byte nSubAuthorityCount = 2;

            // Get SID for builtin administrators
            short Result = AllocateAndInitializeSid(SECURITY_NT_AUTHORITY, nSubAuthorityCount,
                SECURITY_BUILTIN_DOMAIN_RID, DOMAIN_ALIAS_RID_ADMINISTRATORS,
                0, 0, 0, 0, 0, 0, out usersSid);
            if (Result == 0)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            try
            {
                // Lookup main user and domain
                StringBuilder mainName = new StringBuilder(256);
                uint mainNameCapacity = (uint)mainName.Capacity;
                StringBuilder domainName= new StringBuilder(256);
                uint domainNameCapacity = (uint)domainName.Capacity;
                SID_NAME_USE use;
                LookupAccountSid(null,usersSid, mainName, ref mainNameCapacity, domainName, ref domainNameCapacity, out use);

                // Returns only the account name. The domain part is not included.
                if(mainName != null)
                    retVal = mainName.ToString();
            }
            finally
            {
                FreeSid(usersSid);
            }
            return retVal;
        }
    }
}
