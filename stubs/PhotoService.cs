// Stand-in for the online photo service that the wizard uploads to: it serves the service's
// protocol on an HttpListener; its albums are the subfolders of a folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace ZaldeDex
{
    /// <summary>
    /// Nahradni fotosluzba, spousti se jako: PhotoService.exe PREFIX SLOZKA
    /// </summary>
    static class PhotoService
    {
        /// <summary>
        /// Vstupni bod nahradni sluzby
        /// </summary>
        static void Main(string[] args)
        {
            Run(args[0], args[1]);
        }

        /// <summary>
        /// Obsluhuje pozadavky na danem prefixu nad slozkou alb, dokud neni zastavena
        /// </summary>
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
                string body = "", frob = query["frob"] + "", album = Path.Combine(folder, query["album"] + "");
                bool approved;
                int status = 200;
                switch (context.Request.Url.AbsolutePath.Substring(new Uri(prefix).AbsolutePath.Length))
                {
                    case "frob":
                        frobs[body = Guid.NewGuid().ToString()] = false;
                        break;
                    case "auth":
                        if (frobs.ContainsKey(frob))
                            frobs[frob] = true;
                        else
                            status = 404;
                        break;
                    case "token":
                        if (frobs.TryGetValue(frob, out approved) && approved)
                            tokens.Add(body = Guid.NewGuid().ToString());
                        else
                            status = 403;
                        break;
                    case "albums":
                        if (tokens.Contains(query["token"] + ""))
                            body = string.Join("\n", Directory.GetDirectories(folder).Select(Path.GetFileName));
                        else
                            status = 403;
                        break;
                    case "upload":
                        if (!tokens.Contains(query["token"] + ""))
                            status = 403;
                        else if (!Directory.Exists(album))
                            status = 404;
                        else
                            using (var file = File.Create(Path.Combine(album, query["name"])))
                                context.Request.InputStream.CopyTo(file);
                        break;
                    default:
                        status = 404;
                        break;
                }
                context.Response.StatusCode = status;
                byte[] data = Encoding.UTF8.GetBytes(body);
                context.Response.OutputStream.Write(data, 0, data.Length);
                context.Response.Close();
            }
        }
    }
}
