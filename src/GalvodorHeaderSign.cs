/*
 * Signs an outgoing request by adding a date header and an authorisation header to its header
 * collection. Sign formats the current UTC time. SignWithDate sets the date header first, so it is
 * among the signed headers. SigningInfoForRequest then builds, in order, the sorted header list, a
 * canonical request, a string to sign holding that request's SHA-256 hash, and an HMAC-SHA256
 * signature under a key derived from the secret and the day. The returned SigningInfo keeps each
 * intermediate string.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

using Encoding = System.Text.Encoding;
using SHA256 = System.Security.Cryptography.SHA256;
using SHA256Managed = System.Security.Cryptography.SHA256Managed;
using HMACSHA256 = System.Security.Cryptography.HMACSHA256;

public abstract class GalvodorHeaderSign
{
	private struct HeaderPair
	{
		public string key;
		public string value;
	}

	public struct SignedHeaders
	{
		public string headers;
		public string headerMap;
	}

	public struct SigningInfo
	{
		public string longDate;
		public SignedHeaders headers;
		public string canonicalRequest;
		public string stringToSign;
		public string signature;
		public string authHeader;
	}

	protected GalvodorHeaderSign() { }

	private static byte[] Hash(byte[] data)
	{
		SHA256 sha = new SHA256Managed();
		return sha.ComputeHash(data);
	}

	private static string Hex(byte[] data)
	{
		String hashString = System.BitConverter.ToString(data);
		hashString = hashString.Replace("-", string.Empty);
		// BitConverter gives uppercase pairs with dashes, such as 0A-FF; this returns 0aff.
		return hashString.ToLower();
	}

	private static byte[] HMAC(byte[] key, byte[] source)
	{
		HMACSHA256 hmac = new HMACSHA256(key);

		return hmac.ComputeHash(source);
	}

	private static SignedHeaders SignHeaders(WebHeaderCollection headers, string[] signedHeaders)
	{
		List<HeaderPair> headerList = new List<HeaderPair>();
		// With null, every header in the collection is signed, which is how SignWithDate calls it.
		if (signedHeaders == null) // Sign all the headers present
		{
			foreach (string key in headers.AllKeys)
			{
				HeaderPair pair;
				pair.key = key;
				pair.value = headers.Get(key);
				headerList.Add(pair);
			}
		}
		else
		{
			foreach (string key in signedHeaders)
			{
				HeaderPair pair;
				pair.key = key;
				pair.value = headers.Get(key);
				headerList.Add(pair);
			}
		}
		// Sorting by key makes the result independent of insertion order: headers b:2 and a:1 give
		// headers a;b; and a headerMap of a:1 then b:2, each followed by a newline.
		headerList.Sort(delegate(HeaderPair s1, HeaderPair s2)
			{
				return s1.key.CompareTo(s2.key);
			});
		SignedHeaders signed;
		signed.headers = string.Empty;
		signed.headerMap = string.Empty;
		foreach (HeaderPair pair in headerList)
		{
			signed.headers += pair.key + ";";
			signed.headerMap += pair.key + ":" + pair.value + "\n";
		}

		return signed;
	}

	private static string CanonicalRequest(string method, Uri uri, string payload, SignedHeaders signedHeaders)
	{
		// The six parts are joined with newlines, and headerMap already ends in one, so an empty
		// line follows it; the payload enters only as its SHA-256 hex, so it must match the bytes
		// sent exactly.
		return string.Join("\n", new string[]
			{
				method,
				uri.AbsolutePath,
				uri.Query,
				signedHeaders.headerMap,
				signedHeaders.headers,
				Hex(Hash(Encoding.UTF8.GetBytes(payload)))
			});
	}

	private static string StringToSign(string canonicalRequest, string longDate)
	{
		return string.Join("\n", new string[]
			{
				"RALLARIX-HMAC-SHA256",
				longDate,
				Hex(Hash(Encoding.UTF8.GetBytes(canonicalRequest)))
			});
	}

	private static string Signature(string stringToSign, string key, string shortDate)
	{
		// Key derivation is chained: the prefixed secret keys an HMAC of the yyyyMMdd day, that
		// result keys the scope string, and that in turn keys the string to sign.
		byte[] signedKey = HMAC(Encoding.UTF8.GetBytes("RALLARIX" + key), Encoding.UTF8.GetBytes(shortDate));
		signedKey = HMAC(signedKey, Encoding.UTF8.GetBytes("xn_request"));
		signedKey = HMAC(signedKey, Encoding.UTF8.GetBytes(stringToSign));
		return Hex(signedKey);
	}

	private static string AuthHeader(string keyId, string shortDate, string signedHeaders, string signature)
	{
		return string.Format("RALLARIX-HMAC-SHA256 Credential={0}/{1}/xn_request, SignedHeaders={2}, Signature={3}", keyId, shortDate, signedHeaders, signature);
	}

	private static SigningInfo SigningInfoForRequest(string method, Uri uri, WebHeaderCollection headers, string payload, string[] signedHeaders, string id, string secret, string longDate)
	{
		// The first eight characters of the yyyyMMddTHHmmss form are the yyyyMMdd day.
		string shortDate = longDate.Substring(0, 8);

		SigningInfo signingInfo;
		signingInfo.longDate = longDate;
		signingInfo.headers = SignHeaders(headers, signedHeaders);
		signingInfo.canonicalRequest = CanonicalRequest(method, uri, payload, signingInfo.headers);
		signingInfo.stringToSign = StringToSign(signingInfo.canonicalRequest, longDate);
		signingInfo.signature = Signature(signingInfo.stringToSign, secret, shortDate);
		signingInfo.authHeader = AuthHeader(id, shortDate, signingInfo.headers.headers, signingInfo.signature);
		return signingInfo;
	}

	private static SigningInfo SignWithDate(string method, Uri uri, WebHeaderCollection headers, string payload, string id, string secret, string longDate)
	{
		headers.Set("x-xn-date", longDate);
		SigningInfo signingInfo = SigningInfoForRequest(method, uri, headers, payload, null, id, secret, longDate);
		// Added after signing, so this header is not part of the signature it carries.
		headers.Set("XNAuthorisation", signingInfo.authHeader);
		return signingInfo;
	}

	public static SigningInfo Sign(string method, Uri uri, WebHeaderCollection headers, string payload, string id, string secret)
	{
		DateTime date = DateTime.UtcNow;
		// InvariantCulture keeps the digits and separators independent of the device's locale.
		string longDate = date.ToString("yyyyMMddTHHmmss", System.Globalization.CultureInfo.InvariantCulture);
		return SignWithDate(method, uri, headers, payload, id, secret, longDate);
	}
}
