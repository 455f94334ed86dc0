using System.Security.Cryptography;
using System.Text;
using Boomlagoon.JSON;

namespace Alnero {
	public static class WebData {
		/// <summary>
		/// A UTF-8 JSON object, or null when the bytes hold none.
		/// </summary>
		public static JSONObject DictFromBytes(byte[] bytes) {
			return JSONObject.Parse(Encoding.UTF8.GetString(bytes));
		}

		/// <summary>
		/// Keyed digest (HMAC-SHA256) of the data as lowercase hex.
		/// </summary>
		public static string HexDigest(byte[] key, string data) {
			using (HMACSHA256 hmac = new HMACSHA256(key)) {
				byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(data));
				StringBuilder hex = new StringBuilder(hash.Length * 2);
				foreach (byte b in hash)
					hex.Append(b.ToString("x2"));
				return hex.ToString();
			}
		}
	}
}
