/*
 * Sends simple HTTP requests and returns the body or the outcome. Each request carries a fixed
 * User-Agent value. GetHTML downloads a page and decodes it with the caller's encoding.
 * SendRequest and SendRequestIs POST form-encoded data: the first returns the UTF-8 response text,
 * and the second returns only whether the status was OK.
 */
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using BriviTec.Plist;

namespace LormeMex.Transfer.Util
{
	public class HtmlGet
	{
		/// <summary>
		/// encoding must be a name that Encoding.GetEncoding recognises, such as "utf-8"; the raw
		/// bytes are decoded only after the whole download completes.
		/// </summary>
		public static string GetHTML(string url, string encoding)
		{
			WebClient webClient = new WebClient();
			webClient.Credentials = CredentialCache.DefaultCredentials;
			webClient.Headers.Set("User-Agent", "Microsoft Internet Explorer");
			byte[] bytes = webClient.DownloadData(url);
			return Encoding.GetEncoding(encoding).GetString(bytes);
		}

		public static string SendRequest(string param, string url)
		{
			byte[] bytes = new UTF8Encoding().GetBytes(param);
			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = "POST";
			request.ContentType = "application/x-www-form-urlencoded";
			// ContentLength counts encoded bytes, not characters: "a=é" has 3 characters but 4
			// UTF-8 bytes.
			request.ContentLength = bytes.Length;
			HtmlGet.SetHeaderValue(request.Headers, "User-Agent", "Microsoft Internet Explorer");
			Stream requestStream = request.GetRequestStream();
			requestStream.Write(bytes, 0, bytes.Length);
			requestStream.Close();
			HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse();
			// GetResponse throws for error statuses. This branch therefore sees other non-200
			// success codes, such as NoContent, and returns "".
			if (httpWebResponse.StatusCode.ToString() != "OK")
			{
				httpWebResponse.Close();
				return "";
			}
			StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8);
			string result = streamReader.ReadToEnd();
			try
			{
				streamReader.Close();
				httpWebResponse.Close();
			}
			catch
			{
			}
			return result;
		}

		public static bool SendRequestIs(string param, string url)
		{
			bool result;
			try
			{
				// Unlike SendRequest, any exception, including network errors and error statuses,
				// becomes false here.
				byte[] bytes = new ASCIIEncoding().GetBytes(param);
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "POST";
				request.ContentType = "application/x-www-form-urlencoded";
				request.ContentLength = bytes.Length;
				HtmlGet.SetHeaderValue(request.Headers, "User-Agent", "Microsoft Internet Explorer");
				Stream requestStream = request.GetRequestStream();
				requestStream.Write(bytes, 0, bytes.Length);
				requestStream.Close();
				HttpWebResponse httpWebResponse = (HttpWebResponse)request.GetResponse();
				if (httpWebResponse.StatusCode.ToString() != "OK")
				{
					result = false;
				}
				else
				{
					result = true;
				}
				httpWebResponse.Close();
			}
			catch
			{
				result = false;
			}
			return result;
		}

		public static void SetHeaderValue(WebHeaderCollection header, string name, string value)
		{
			// Writes through WebHeaderCollection's non-public inner collection, which skips the
			// restricted-header check that rejects User-Agent; if the property is absent, the
			// header is silently not set.
			PropertyInfo property = typeof(WebHeaderCollection).GetProperty("InnerCollection", BindingFlags.Instance | BindingFlags.NonPublic);
			if (property != null)
			{
				(property.GetValue(header, null) as NameValueCollection)[name] = value;
			}
		}
	}
}
