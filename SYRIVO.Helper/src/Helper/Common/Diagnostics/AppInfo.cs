/*
 * Resolves the running executable's path once and caches it: from the entry assembly's CodeBase
 * when there is one, otherwise from the native module file name of the process image. Every read
 * of ExecutablePath demands path-discovery permission for file paths, while the native fallback
 * asserts that permission only around its own GetFullPath call.
 */
namespace SYRIVO.Helper.Common.Diagnostics {
	using System;
	using System.IO;
	using System.Reflection;
	using System.Runtime.InteropServices;
	using System.Runtime.Versioning;
	using System.Runtime.CompilerServices;
	using System.Security;
	using System.Security.Permissions;
	using System.Text;

	public static class AppInfo {
		/// <summary>
		/// A zero module handle makes GetModuleFileName report the executable of the current
		/// process.
		/// </summary>
		public static HandleRef NullHandleRef = new HandleRef(null, IntPtr.Zero);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		[ResourceExposure(ResourceScope.None)]
		public static extern int GetModuleFileName(HandleRef hModule, StringBuilder buffer, int length);

		private static string executablePath;

		public static string ExecutablePath {
			get {
				if(executablePath == null) {
					Assembly entryAssembly = Assembly.GetEntryAssembly();
					if(entryAssembly == null) {
						// Buffer of 260 characters; its capacity is passed as the maximum length.
						StringBuilder buffer = new StringBuilder(260);
						GetModuleFileName(NullHandleRef, buffer, buffer.Capacity);
						executablePath = UnsafeGetFullPath(buffer.ToString());
					}
					else {
						Uri uri = new Uri(entryAssembly.CodeBase);
						if(uri.IsFile) {
							// local file, just get the local path
							executablePath = uri.LocalPath + Uri.UnescapeDataString(uri.Fragment);
						}
						else {
							executablePath = uri.ToString();
						}
					}
				}
				// The demand runs on every read, including reads that use the cached value.
				Uri result = new Uri(executablePath);
				if(result.Scheme == "file") {
					new FileIOPermission(FileIOPermissionAccess.PathDiscovery, executablePath).Demand();
				}
				return executablePath;
			}
		}

		internal static string UnsafeGetFullPath(string fileName) {
			string fullPath = fileName;
			// The assert lets GetFullPath resolve the path even when callers lack path-discovery
			// permission, and the finally revokes it.
			new FileIOPermission(PermissionState.None) { AllFiles = FileIOPermissionAccess.PathDiscovery }.Assert();
			try {
				fullPath = Path.GetFullPath(fileName);
			}
			finally {
				FileIOPermission.RevertAssert();
			}
			return fullPath;
		}
	}
}
