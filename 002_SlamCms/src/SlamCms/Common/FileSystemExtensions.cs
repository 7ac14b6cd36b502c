using System;
using System.IO;

namespace SlamCms.Common
{
	public static class FileSystemExtensions
	{
		/// <summary>
		/// Gets the file hex string.
		/// </summary>
		/// <param name="assemblyPath">The assembly path.</param>
		/// <returns></returns>
		public static string GetFileHexString(this string assemblyPath)
		{
			if (!Path.IsPathRooted(assemblyPath))
			{
				// Relative paths resolve against the process current directory, which need not be
				// the application folder.
				assemblyPath = Path.Combine(Environment.CurrentDirectory, assemblyPath);
			}

			return GetFileByteArray(assemblyPath).GetHexStringFromByteArray();
		}

		/// <summary>
		/// Gets the file byte array.
		/// </summary>
		/// <param name="filePath">The file path.</param>
		/// <returns></returns>
		public static byte[] GetFileByteArray(this string filePath)
		{
			using (FileStream fsSource = new FileStream(filePath, FileMode.Open, FileAccess.Read))
			{
				// Read the source file into a byte array.
				byte[] bytes = new byte[fsSource.Length];
				int numBytesToRead = (int)fsSource.Length;
				int numBytesRead = 0;
				// If the file shrinks while being read, the loop stops early and the unread tail
				// of the array stays zero.
				while (numBytesToRead > 0)
				{
					// Read may return anything from 0 to numBytesToRead.
					int n = fsSource.Read(bytes, numBytesRead, numBytesToRead);

					// Break when the end of the file is reached.
					if (n == 0)
						break;

					numBytesRead += n;
					numBytesToRead -= n;
				}

				return bytes;
			}
		}
	}
}
