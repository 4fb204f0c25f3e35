/*
 * Reads the HTTP status code from a WWW response's headers and builds a multipart/form-data POST
 * that uploads one file. The body is assembled by hand: an opening boundary delimiter, the part
 * headers, a blank line, the file bytes and a closing delimiter, all copied into one array that
 * goes to a raw upload handler.
 */
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;
 
public static class HttpUtils
{
    private const byte Hyphen = (byte)'-';

    private static readonly byte[] Crlf = new byte[] { 13, 10 };//<CR><LF>
 
    /// <summary>
    /// Returns 0 whenever the status line is missing or malformed. For "HTTP/1.1 200 OK" it takes
    /// the text between the first and second spaces, giving 200. A line without a reason phrase,
    /// such as "HTTP/1.1 200", has no second space and yields 0.
    /// </summary>
    public static int GetStatusCode(WWW www)
    {
        var headers = www.responseHeaders;
        if (headers == null)
        {
            return 0;
        }
 
        string statusLine;
        if (!headers.TryGetValue("STATUS", out statusLine))//ex: "HTTP/1.1 200 OK"
        {
            return 0;
        }
 
        if (string.IsNullOrEmpty(statusLine))
        {
            return 0;
        }
 
        if (!statusLine.StartsWith("HTTP/"))
        {
            return 0;
        }
 
        var statusSpacePos = statusLine.IndexOf(' ');
        if (statusSpacePos == -1)
        {
            return 0;
        }
 
        var statusSpacePos2 = statusLine.IndexOf(' ', statusSpacePos + 1);
        if (statusSpacePos2 == -1)
        {
            return 0;
        }
 
        var statusCodeStr = statusLine.Substring(statusSpacePos + 1, statusSpacePos2 - statusSpacePos - 1);
        var result = 0;
        if (!int.TryParse(statusCodeStr, out result))
        {
            return 0;
        }
 
        return result;
    }
 
 
    public static UnityWebRequest PostFile(string url, string filePath, string fieldName, string serverFilename, string contentType)
    {
        var boundary = UnityWebRequest.GenerateBoundary();
 
        var delimiter = GetBoundaryDelimeter(boundary, false);
 
        var delimiterLast = GetBoundaryDelimeter(boundary, true);
 
        var chunks = new[]
        {
            delimiter,
            Encoding.UTF8.GetBytes(string.Format("Content-Disposition: form-data; name=\"{0}\"; filename=\"{1}\"\r\n", fieldName, serverFilename)),
            Encoding.UTF8.GetBytes(string.Format("Content-Type: {0}\r\n", contentType)),
            Crlf,
            File.ReadAllBytes(filePath),
            delimiterLast,
        };
 
        // The array is sized to the sum of the chunk lengths, and the loop copies each chunk in
        // order at a running offset.
        var allData = new byte[chunks.Sum(b => b.Length)];
 
        var pos = 0;
        for (var j = 0; j < chunks.Length; j++)
        {
            var curChunk = chunks[j];
            System.Buffer.BlockCopy(curChunk, 0, allData, pos, curChunk.Length);
            pos += curChunk.Length;
        }
 
        var result = new UnityWebRequest(url, UnityWebRequest.kHttpVerbPOST);
        result.SetRequestHeader("Content-Type", "multipart/form-data; boundary=\"" + Encoding.ASCII.GetString(boundary) + '\"');
        result.uploadHandler = new UploadHandlerRaw(allData);
        // Turning off Expect: 100-continue makes the body go out without waiting for an interim
        // server reply.
        result.useHttpContinue = false;
 
        return result;
    }
 
    /// <summary>
    /// Builds "--boundary\r\n" for the opening delimiter or "\r\n--boundary--" for the closing one.
    /// The closing delimiter's leading CRLF ends the file data, so a 40-byte boundary gives 44 or
    /// 46 bytes.
    /// </summary>
    private static byte[] GetBoundaryDelimeter(byte[] boundary, bool isLast)
    {
        var res = new byte[boundary.Length + (isLast ? 6 : 4)];
        var pos = 0;
        if (isLast)
        {
            System.Buffer.BlockCopy(Crlf, 0, res, pos, Crlf.Length);
            pos += Crlf.Length;
        }
        res[pos++] = Hyphen;
        res[pos++] = Hyphen;
        System.Buffer.BlockCopy(boundary, 0, res, pos, boundary.Length);
        pos += boundary.Length;
 
        if (!isLast)
        {
            System.Buffer.BlockCopy(Crlf, 0, res, pos, Crlf.Length);
            pos += Crlf.Length;
        }
        else
        {
            res[pos++] = Hyphen;
            res[pos++] = Hyphen;
        }
        return res;
    }
}
