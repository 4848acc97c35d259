/*
 * Opens URLs for reading: http and https go through one shared HttpClient with a synchronous GET,
 * file URLs open the local path, and other schemes fail. urlStream returns the raw stream, while
 * urlReader also undoes gzip content encoding and chooses a character encoding from the content
 * type or by inspecting the stream before building a strict decoding reader through
 * getReaderFromStream.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.IO;
using System.IO.Compression;
using Saxon.Ejava.lang;
using Saxon.Hej;
using Saxon.Hej.lib;
using HttpClient = System.Net.Http.HttpClient;
using System.Text;
using Saxon.Ejava.net;
using Saxon.Hej.resource;

namespace Saxon.Impl.Overrides
{
    public class ResourceLoader
    {
        public static int MAX_REDIRECTS = 20;
        
        /// <summary>
        /// Shared across all requests so connections are reused instead of creating a client per
        /// call.
        /// </summary>
        private static readonly HttpClient _client = new HttpClient();

        public static URLConnection urlConnection(URL url)
        {
            if ("http" == url.getProtocol() || "https" == url.getProtocol())
            {
                
                // The whole response is fetched here, before the connection object is built.
                var response = readHttp(url.toURI().ToString());
                
                
                return new HttpURLConnection(url, response);
                
            } else if ("file" == url.getProtocol())
            {
                Stream fileStream = File.OpenRead(url.getPath());

                var conn = new URLConnection(url, fileStream);
                return conn;

            }
            else  
            {
                throw new IOException("Cannot handle protocol " + url.getProtocol());
            }
        }

        public static HttpResponseMessage readHttp(String uri)
        {
            
            try
            {
                var req = new HttpRequestMessage(HttpMethod.Get, uri);

                req.Headers.Add("user-agent", "Mozilla/5.0 (iPhone; CPU iPhone OS 10_3 like Mac OS X)");
                
                // Send blocks until the response is read; a non-success status makes
                // EnsureSuccessStatusCode throw HttpRequestException, which is rewrapped as
                // IOException below.
                var response = _client.Send(req);
                response.EnsureSuccessStatusCode();
                
                return response;
            }
            catch (HttpRequestException e)
            {
                throw new IOException("Failed to retrieve HTTP resource " + uri, e);
            }

        }

        public static Stream urlStream(Configuration config, String url)
        {
            
            
            try
            {
                var iUrl = new URL(url);
                var conn = urlConnection(iUrl);
                return conn.getInputStream();
            }
            catch (Exception e)
            {
                // Any failure, including a malformed URL or a missing file, becomes an IOException
                // carrying only the original message.
                throw new IOException("Failed to open connection to " + url + ": " + e.Message);
            }
        }

        public static TextReader urlReader(Configuration config, String url, String requestedEncoding)
        {
            
            URL iUrl = new URL(url);
            URLConnection conn = urlConnection(iUrl);
            
            
            var fileStream = conn.getInputStream();

            String contentEncoding = conn.getContentEncoding();
            string declaredEncoding = null;
            if ("gzip" == contentEncoding)
            {
                fileStream = new GZipStream(fileStream, CompressionMode.Decompress);
            }

            // Content type is consulted only for non-file URLs, so a file URL always ends in
            // encoding inference.
            var isXml = false;
            if (!url.StartsWith("file:"))
            {
                var ct = conn.getContentType();
                if (ct != null)
                {
                    var parsed = new ParsedContentType(ct);
                    isXml = parsed.isXmlMediaType;
                    declaredEncoding = parsed.encoding;
                }
            }
            try
            {
                if (requestedEncoding == null)
                {
                    requestedEncoding = "UTF-8";
                }

                // Inference runs when no charset was declared, and also for XML media types even
                // if one was; requestedEncoding, defaulting to UTF-8, is passed to it.
                if (declaredEncoding == null | isXml)
                {
                    declaredEncoding = EncodingDetector.inferStreamEncoding(fileStream, requestedEncoding, null);
                }
            }
            catch (IOException)
            {
                // If inspecting the stream fails, UTF-8 is assumed.
                declaredEncoding = "UTF-8";
            }

            var reader = getReaderFromStream(fileStream, declaredEncoding, false);
            return reader;                   
        }
        
        public static TextReader getReaderFromStream(Stream input, string encoding, bool fallback)
        {
            // Plain "utf-16" is read as big-endian, since byte order mark detection is switched
            // off in the readers below.
            if (encoding.ToLowerInvariant() == "utf-16")
            {
                encoding = "utf-16be";
            }

            // With fallback, undecodable bytes become U+FFFD; without it, decoding errors throw.
            if (fallback)
            {
                return new StreamReader(input, System.Text.Encoding.GetEncoding(encoding,
                    new System.Text.EncoderReplacementFallback("\uFFFD"),
                    new System.Text.DecoderReplacementFallback("\uFFFD")), false);
            }
            else
            {
              return new StreamReader(input, System.Text.Encoding.GetEncoding(encoding,
                    new System.Text.EncoderExceptionFallback(),
                    new System.Text.DecoderExceptionFallback()), false);
            }
        }
    }
}
