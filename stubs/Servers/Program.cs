// Stands in for the game's servers: the activation (licence) server and the video upload server.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine.StandIn;

/// <summary>
/// Both servers on 127.0.0.1 in one HttpListener. The licence port answers every request with
/// "verification core error" in PostStream's signed response format; the video port stores a POSTed
/// zip ("video" field of a multipart form, else the raw body) as videoStore/ID.zip, answers its link
/// http://127.0.0.1:PORT/v/ID.zip as text, and serves that link on GET.
/// </summary>
public class ServersHost
{
    public int LicencePort, VideoPort;
    public string VideoStore, AppKey;
    HttpListener listener = new HttpListener();

    /// <summary>Starts with the ports, videoStore and appKey of the settings file.</summary>
    public static ServersHost Start()
    {
        return Start(Settings.GetInt("licencePort", 18081), Settings.GetInt("videoPort", 18082), Settings.GetPath("videoStore"), Settings.Get("appKey"));
    }

    public static ServersHost Start(int licencePort, int videoPort, string videoStore, string appKey)
    {
        // An empty videoStore falls back to "uploads" under the current directory. The full path
        // is fixed at start.
        var h = new ServersHost { LicencePort = licencePort, VideoPort = videoPort, AppKey = appKey ?? "",
            VideoStore = Path.GetFullPath(string.IsNullOrEmpty(videoStore) ? "uploads" : videoStore) };
        // One listener serves both ports. Handle tells them apart by the local port a request came
        // in on.
        h.listener.Prefixes.Add("http://127.0.0.1:" + licencePort + "/");
        h.listener.Prefixes.Add("http://127.0.0.1:" + videoPort + "/");
        h.listener.Start();
        new Thread(h.Loop) { IsBackground = true }.Start();
        Log("licence server on 127.0.0.1:{0}{1}, video server on 127.0.0.1:{2}, store {3}", licencePort, h.AppKey == "" ? " (no appKey set)" : "", videoPort, h.VideoStore);
        return h;
    }

    public void Stop()
    {
        try { listener.Close(); } catch (Exception) { }
    }

    static void Log(string format, params object[] args)
    {
        Console.WriteLine("[servers] " + format, args);
    }

    void Loop()
    {
        while (true) {
            HttpListenerContext c;
            // GetContext throws once Stop closes the listener, and that is what ends this thread.
            try { c = listener.GetContext(); } catch (Exception) { return; }
            // Each request runs on the pool, so the loop is back in GetContext at once.
            ThreadPool.QueueUserWorkItem(_ => Handle(c));
        }
    }

    void Handle(HttpListenerContext c)
    {
        var req = c.Request;
        string note;
        int status = 200;
        byte[] answer;
        try {
            var ms = new MemoryStream();
            req.InputStream.CopyTo(ms);
            byte[] body = ms.ToArray();
            if (req.LocalEndPoint.Port == LicencePort) {
                note = Licence(body, req.Headers["X-Signature"], out answer);
                c.Response.ContentType = "application/octet-stream";
            } else {
                c.Response.ContentType = "text/plain; charset=utf-8";
                note = Video(req, body, ref status, out answer);
            }
        } catch (Exception e) {
            status = 500;
            // The message is both the 500 body and the logged note.
            answer = Encoding.UTF8.GetBytes(note = e.Message);
        }
        Log("{0} {1} -> {2} {3}", req.HttpMethod, req.Url, status, note);
        // Write failures are dropped, since the request is already logged.
        try {
            c.Response.StatusCode = status;
            c.Response.ContentLength64 = answer.Length;
            c.Response.OutputStream.Write(answer, 0, answer.Length);
            c.Response.Close();
        } catch (Exception) { }
    }

    byte[] Mac(byte[] data, int count)
    {
        using (var h = new HMACSHA256(Encoding.UTF8.GetBytes(AppKey))) return h.ComputeHash(data, 0, count);
    }

    /// <summary>Logs the request's fields (PostStream's format) and always refuses.</summary>
    string Licence(byte[] body, string signature, out byte[] answer)
    {
        var note = new StringBuilder();
        // Fields are a 4-byte length in machine order, then that many UTF-8 bytes, read as
        // name=value pairs: "code","1" logs as "code=1 ". A length running past the body stops the
        // read.
        for (int p = 0, n = 0; p + 4 <= body.Length; n++) {
            int len = BitConverter.ToInt32(body, p);
            if (len < 0 || len > body.Length - p - 4) break;
            note.Append(Encoding.UTF8.GetString(body, p + 4, len)).Append(n % 2 == 0 ? "=" : " ");
            p += 4 + len;
        }
        // The header must be the lowercase hex of HMAC-SHA256 over the whole body with AppKey. A
        // missing header is null and fails.
        bool signedOk = signature == BitConverter.ToString(Mac(body, body.Length)).Replace("-", "").ToLowerInvariant();
        // The answer is a length, the text, then a 32-byte HMAC of those two: 4 + 23 + 32 = 59
        // bytes here.
        byte[] s = Encoding.UTF8.GetBytes("verification core error"), r = new byte[4 + s.Length + 32];
        BitConverter.GetBytes(s.Length).CopyTo(r, 0);
        s.CopyTo(r, 4);
        Mac(r, 4 + s.Length).CopyTo(r, 4 + s.Length);
        answer = r;
        return note + (signedOk ? "(signature ok)" : "(signature bad or missing)") + ": verification core error";
    }

    string Video(HttpListenerRequest req, byte[] body, ref int status, out byte[] answer)
    {
        string note;
        // Only names in Guid "N" form, as written on POST, match. Any other path gets a 404.
        var get = Regex.Match(req.Url.AbsolutePath, "^/v/([0-9a-f]{32}\\.zip)$");
        string file = get.Success ? Path.Combine(VideoStore, get.Groups[1].Value) : null;
        // A POST stores on any path, not only under /v/.
        if (req.HttpMethod == "POST") {
            byte[] zip = FormFile(body, req.ContentType ?? "", "video");
            if (zip == null) {
                status = 400;
                note = "no \"video\" field";
            } else {
                string id = Guid.NewGuid().ToString("N");
                Directory.CreateDirectory(VideoStore);
                File.WriteAllBytes(Path.Combine(VideoStore, id + ".zip"), zip);
                note = string.Format("http://127.0.0.1:{0}/v/{1}.zip", VideoPort, id);
                answer = Encoding.UTF8.GetBytes(note);
                return "stored " + zip.Length + " bytes, link " + note;
            }
        } else if (file != null && File.Exists(file)) {
            answer = File.ReadAllBytes(file);
            return answer.Length + " bytes";
        } else {
            status = 404;
            note = "not found";
        }
        answer = Encoding.UTF8.GetBytes(note);
        return note;
    }

    /// <summary>The named field of a multipart/form-data body; a body of another type is taken whole.</summary>
    static byte[] FormFile(byte[] body, string contentType, string field)
    {
        var boundary = Regex.Match(contentType, "^multipart/.*boundary=\"?([^\";]+)", RegexOptions.IgnoreCase);
        if (!boundary.Success) return body;
        // Latin-1 maps each byte to one char and back, so the zip's bytes survive splitting as
        // text.
        var latin1 = Encoding.GetEncoding(28591);
        foreach (string part in latin1.GetString(body).Split(new[] { "--" + boundary.Groups[1].Value }, StringSplitOptions.None)) {
            int h = part.IndexOf("\r\n\r\n");
            if (h < 0 || !Regex.IsMatch(part.Substring(0, h), "[;\\s]name=\"?" + field + "\"?(;|\\s|$)", RegexOptions.IgnoreCase)) continue;
            string data = part.Substring(h + 4);
            // The CRLF before the next boundary belongs to the delimiter, not the file.
            return latin1.GetBytes(data.EndsWith("\r\n") ? data.Substring(0, data.Length - 2) : data);
        }
        return null;
    }
}

static class Program
{
    /// <summary>Runs until killed, or for N seconds with --seconds N.</summary>
    static void Main(string[] args)
    {
        int i = Array.IndexOf(args, "--seconds");
        var host = ServersHost.Start();
        // With no --seconds, or no value after it, this sleeps forever.
        Thread.Sleep(i >= 0 && i + 1 < args.Length ? int.Parse(args[i + 1]) * 1000 : Timeout.Infinite);
        host.Stop();
    }
}
