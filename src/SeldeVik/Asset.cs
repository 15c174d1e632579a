using System.Security.Cryptography;
using System.Text;

namespace SeldeVik
{
	/// <summary>
	/// One file of a Package: its path inside the package and the MD5 of its bytes (lowercase hex).
	/// </summary>
	public class Asset : BratazoObject
	{
		public string name;
		public string md5;
		public string mimeType;

		public static string Md5Sum(string text)
		{
			return Md5Sum(Encoding.UTF8.GetBytes(text));
		}

		public static string Md5Sum(byte[] bytes)
		{
			using (MD5 md5 = MD5.Create()) {
				StringBuilder sb = new StringBuilder();
				foreach (byte b in md5.ComputeHash(bytes)) {
					sb.Append(b.ToString("x2"));
				}
				return sb.ToString();
			}
		}
	}
}
