// Stand-in for Windows' cacls.exe, as FxInstallTools.GrantChangePermissionToUsers runs it:
//   cacls "<path>" /t /e /g "<domain>\<group>":c
// It gives the change permission (read and write) on the path, and with /t on everything below
// it, to the group and to other users. A path that does not exist is left as it is.
using System;
using System.IO;
using Mono.Unix;

namespace CymeNix.Stubs
{
	public static class Cacls
	{
		public static int Main(string[] args)
		{
			if (args.Length < 1 || Array.IndexOf(args, "/g") < 0)
			{
				Console.Error.WriteLine("usage: cacls <path> [/t] [/e] /g user:perm");
				return 1;
			}
			// Windows paths (MONO_IOMAP maps them for the program, not for Mono.Unix)
			string path = args[0].Replace('\\', '/');
			// A path that does not exist yet (a database about to be created) has nothing to change.
			if (File.Exists(path) || Directory.Exists(path))
				Grant(path, Array.IndexOf(args, "/t") >= 0);
			return 0;
		}

		private static void Grant(string path, bool recursive)
		{
			UnixFileSystemInfo entry = UnixFileSystemInfo.GetFileSystemEntry(path);
			FileAccessPermissions grant = FileAccessPermissions.GroupRead | FileAccessPermissions.GroupWrite
				| FileAccessPermissions.OtherRead | FileAccessPermissions.OtherWrite;
			if (entry.IsDirectory)
				grant |= FileAccessPermissions.GroupExecute | FileAccessPermissions.OtherExecute;
			entry.FileAccessPermissions |= grant;
			if (recursive && entry.IsDirectory)
				foreach (string child in Directory.GetFileSystemEntries(path))
					Grant(child, true);
		}
	}
}
