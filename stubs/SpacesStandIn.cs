// A stand-in for the Windows Live Spaces server, which no longer exists. It listens on 127.0.0.1
// and takes the library's requests in proxy form (http_proxy=http://127.0.0.1:PORT), for example
// "GET http://alice.spaces.live.com/blog/feed.rss HTTP/1.1", answering each with the file
// ROOT/HOST/PATH as text/xml, or 404 when there is no such file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SpacesStandIn
{
    /// <summary>
    /// Serves the files below a root folder to requests in proxy form
    /// </summary>
    public class SpacesServer
    {
        #region Private Fields #################################################################################################
        private readonly string root_;
        private readonly TextWriter log_;
        private readonly TcpListener listener_;
        #endregion

        #region Constructors ###################################################################################################
        /// <summary>
        /// Starts listening on 127.0.0.1 at port (0 takes a free one), and logs a line for each request
        /// </summary>
        public SpacesServer(string root, int port, TextWriter log)
        {
            root_ = root;
            log_ = TextWriter.Synchronized(log);
            listener_ = new TcpListener(IPAddress.Loopback, port);
            listener_.Start();
            new Thread(_Serve) { IsBackground = true }.Start();
        }
        #endregion

        #region Public Getter/Setter ##########################################################################################
        /// <summary>
        /// The port it listens on
        /// </summary>
        public int Port
        {
            get { return ((IPEndPoint)listener_.LocalEndpoint).Port; }
        }
        #endregion

        #region Public Methods #################################################################################################
        /// <summary>
        /// mono stubs/bin/SpacesStandIn.exe PORT [ROOT], ROOT by default the sample folder stubs/spaces
        /// </summary>
        public static void Main(string[] args)
        {
            string root = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "spaces");
            SpacesServer server = new SpacesServer(root, int.Parse(args[0]), Console.Out);
            Console.WriteLine("Serving {0} on 127.0.0.1:{1}", Path.GetFullPath(root), server.Port);
            Thread.Sleep(Timeout.Infinite);
        }
        #endregion

        #region Private Methods ################################################################################################
        private void _Serve()
        {
            while (true)
            {
                TcpClient client = listener_.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => _Answer(client));
            }
        }

        /// <summary>
        /// Reads one request and answers it with the file for its URL, then closes the connection
        /// </summary>
        private void _Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                string[] requestLine = (reader.ReadLine() ?? "").Split(' ');
                while (!string.IsNullOrEmpty(reader.ReadLine())) { }

                string status = "404 Not Found";
                byte[] body = new byte[0];
                Uri url;
                if (requestLine.Length == 3 && requestLine[0] == "GET" && Uri.TryCreate(requestLine[1], UriKind.Absolute, out url))
                {
                    string file = Path.Combine(root_, url.Host, url.AbsolutePath.TrimStart('/'));
                    if (File.Exists(file))
                    {
                        status = "200 OK";
                        body = File.ReadAllBytes(file);
                    }
                }
                log_.WriteLine("{0} {1}", requestLine.Length > 1 ? requestLine[1] : "", status);

                byte[] head = Encoding.ASCII.GetBytes(string.Format(
                    "HTTP/1.1 {0}\r\nContent-Type: text/xml\r\nContent-Length: {1}\r\nConnection: close\r\n\r\n", status, body.Length));
                stream.Write(head, 0, head.Length);
                stream.Write(body, 0, body.Length);
            }
        }
        #endregion
    }
}
