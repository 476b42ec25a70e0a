// Stand-in for the online photo service that the wizard uploads to; albums are subfolders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ZaldeDex
{
    /// <summary>Nahradni fotosluzba, spousti se jako: PhotoService.exe PREFIX SLOZKA</summary>
    static class PhotoService
    {
        /// <summary>Vstupni bod nahradni sluzby</summary>
        static void Main(string[] args)
        {
            Run(args[0], args[1]);
        }

        /// <summary>Obsluhuje pozadavky na danem prefixu nad slozkou alb, dokud neni zastavena</summary>
        internal static void Run(string prefix, string folder)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            // frob -> approved
            var frobs = new Dictionary<string, bool>();
            var tokens = new HashSet<string>();
            while (true)
            {
                var context = listener.GetContext();
                var query = context.Request.QueryString;
                string path = context.Request.Url.Segments.Last();
                string body = "", frob = query["frob"] + "", album = Path.Combine(folder, query["album"] + "");
                if (path == "frob")
                    frobs[body = Guid.NewGuid().ToString()] = false;
                else if (path == "auth" && frobs.ContainsKey(frob))
                    frobs[frob] = true;
                else if (path == "token" && frobs.TryGetValue(frob, out bool approved) && approved)
                    tokens.Add(body = Guid.NewGuid().ToString());
                else if (path == "token" || (path == "albums" || path == "upload") && !tokens.Contains(query["token"] + ""))
                    context.Response.StatusCode = 403;
                else if (path == "albums")
                    body = string.Join("\n", Directory.GetDirectories(folder).Select(Path.GetFileName));
                else if (path == "upload" && Directory.Exists(album))
                    using (var file = File.Create(Path.Combine(album, query["name"])))
                        context.Request.InputStream.CopyTo(file);
                else
                    context.Response.StatusCode = 404;
                context.Response.Close(Encoding.UTF8.GetBytes(body), false);
            }
        }
    }
}
