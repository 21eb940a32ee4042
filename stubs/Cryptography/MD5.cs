// Stands in for MyMD5.MD5: the MD5 of System.Security.Cryptography as a hex string.
using System;
using System.Text;

namespace MyMD5
{
	public static class MD5
	{
		public static string GetHashString(string text)
		{
			return Convert.ToHexString(System.Security.Cryptography.MD5.HashData(Encoding.UTF8.GetBytes(text)));
		}
	}
}
