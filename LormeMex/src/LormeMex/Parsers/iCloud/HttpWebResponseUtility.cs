using System.Collections.Generic;
using System.Net;

namespace LormeMex.Parsers.iCloud
{
    public class HttpWebResponseUtility
    {
        /// <summary>
        /// Accepts a certificate only when there are no policy errors at all.
        /// </summary>
        private static bool CheckValidationResult(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors errors)
        {
            return errors == System.Net.Security.SslPolicyErrors.None;
        }

        /// <summary>
        /// 创建GET方式的HTTP请求
        /// </summary>
        /// <param name="host">主机</param>
        /// <param name="path">参数</param>
        /// <param name="headers">头</param>
        /// <param name="ssl">是否使用SSL</param>
        /// <param name="cookies">随同HTTP请求发送的Cookie信息，如果不需要身份验证可以为空</param>
        /// <returns></returns>
        public static HttpWebResponse CreateGetHttpResponse(string host, string path, List<HeaderEntity> headers,  bool ssl, CookieCollection cookies)
        {
            string pre = ssl ? "https://" : "http://";
            HttpWebRequest request = WebRequest.Create(string.Format("{0}{1}{2}",pre, host, path)) as HttpWebRequest;
            request.Method = "GET";

            if (headers != null && headers.Count > 0)
            {
                foreach (var item in headers)
                {
                    // Restricted headers such as Content-Type or Host make Headers.Add throw and
                    // must be set through request properties instead.
                    request.Headers.Add(item.Header, item.Value);
                }
            }
            if (cookies != null)
            {
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }
            // GetResponse throws WebException for error status codes. The caller owns the returned
            // response and must dispose it.
            return request.GetResponse() as HttpWebResponse;
        }

        /// <summary>
        /// POST请求处理
        /// </summary>
        /// <param name="body">POST参数处理</param>
        /// <param name="host">主机</param>
        /// <param name="path">参数</param>
        /// <param name="headers">头</param>
        /// <param name="ssl">是否使用SSL</param>
        /// <param name="cookies">cookie</param>
        /// <returns></returns>
        public static HttpWebResponse CreatePostHttpResponse(byte[] body,string host, string path, List<HeaderEntity> headers, bool ssl, CookieCollection cookies)
        {
            string pre = ssl ? "https://" : "http://";
            string url= string.Format("{0}{1}{2}", pre, host, path);
            HttpWebRequest request = null;
            if (ssl)
            {
                // This callback is process-wide and applies to every later HTTPS request, not just
                // this one.
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
                request = WebRequest.Create(url) as HttpWebRequest;

                request.ProtocolVersion = HttpVersion.Version10;
            }
            else
            {
                request = WebRequest.Create(url) as HttpWebRequest;
            }
            request.Method = "POST";
            if (headers != null && headers.Count > 0)
            {
                foreach (var item in headers)
                {
                    request.Headers.Add(item.Header, item.Value);
                }
            }
            
            // Set after the custom headers, which cannot carry Content-Type themselves.
            request.ContentType = "application/x-www-form-urlencoded";
            if (cookies != null)
            {
                request.CookieContainer = new CookieContainer();
                request.CookieContainer.Add(cookies);
            }

            // A null or empty body sends the POST without opening the request stream.
            if (body != null && body.Length>0)
            {
                using (System.IO.Stream requestStream = request.GetRequestStream())
                {
                    requestStream.Write(body, 0, body.Length);
                }
            }

            return request.GetResponse() as HttpWebResponse;
        }

    }
}
