using System.Collections.Concurrent;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;

namespace SlamCms.Common
{
	/// <summary>
	/// Extension methods for hexadecimal string generation from byte array
	/// </summary>
	public static class ByteExtensionMethods
	{
		/// <summary>
		/// Generates the hex string from byte array.
		/// </summary>
		/// <param name="byteArray">The byte array.</param>
		/// <returns>Hexadecimal string</returns>
		public static string GetHexStringFromByteArray(this byte[] byteArray)
		{
			var hex = new char[byteArray.Length * 2];
			byte b;
			for (int i = 0; i < byteArray.Length; i++)
			{
				b = ((byte)(byteArray[i] >> 4));
				// Nibbles 0-9 add 0x30 for '0'-'9', 10-15 add 0x37 for 'A'-'F', so output is
				// uppercase: 0xAB gives "AB".
				hex[i * 2] = (char)(b > 9 ? b + 0x37 : b + 0x30);
				b = ((byte)(byteArray[i] & 0xF));
				hex[i * 2 + 1] = (char)(b > 9 ? b + 0x37 : b + 0x30);
			}
			// The 0x prefix is always added, so an empty array yields "0x".
			return "0x" + new string(hex);
		}
	}
}
