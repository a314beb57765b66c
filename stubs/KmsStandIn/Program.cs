// Stand-in for the desktop agent, the relay and the router (KMS), which this machine lacks: a
// loopback TCP server built on KMSCC's own KMSComm/KMSParamList framing. It serves the files of
// one folder and answers every opcode KMSClient sends from that folder and its start options.
//   KmsStandIn.exe --port N --key KEY --folder DIR [--user EMAIL] [--min-version V]
//   KmsStandIn.exe --notify PORT MESSAGE      (pushes one kms_notify message, then exits)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml;
using KMSCC;
using KMSCC.Network;

namespace KmsStandIn
{
    public class Program
    {
        private static readonly ManualResetEvent Killed = new ManualResetEvent(false);

        public static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
                options[args[i].TrimStart('-')] = args[i + 1];

            if (options.ContainsKey("notify"))
                return Notify(int.Parse(options["notify"]), args.Length > 2 ? args[2] : "");

            var agent = new Agent(int.Parse(options["port"]), options["key"], Path.GetFullPath(options["folder"]),
                options.TryGetValue("user", out var user) ? user : null,
                options.TryGetValue("min-version", out var minVersion) ? minVersion : "0");
            var listener = new TcpListener(IPAddress.Loopback, agent.Port);
            listener.Start();
            Console.WriteLine("KMS stand-in on 127.0.0.1:{0} serving {1}", agent.Port, agent.Folder);
            new Thread(() =>
            {
                while (true)
                {
                    var socket = listener.AcceptSocket();
                    ThreadPool.QueueUserWorkItem(_ => agent.Serve(socket, Killed));
                }
            }) { IsBackground = true }.Start();
            Killed.WaitOne();
            Console.WriteLine("KMS stand-in ended by opcode 666");
            return 0;
        }

        private static int Notify(int port, string message)
        {
            using (var tcp = TimeOutSocket.Connect("127.0.0.1", port, 5000))
            {
                var list = new KMSParamList(new KMSComm(tcp.Client, false), null);
                list.Enqueue(new KMSParam(list, message, true));
                list.RemoteCall(KMSOpcode.KMS_OPCODE_AGENT_NOTIFY);
                return list.OpCode == KMSOpcode.KMS_OPCODE_ERROR ? 1 : 0;
            }
        }
    }

    public partial class Agent
    {
        public int Port { get; }
        public string Key { get; }
        public string Folder { get; }
        private readonly string _user;
        private readonly string _minVersion;

        public Agent(int port, string key, string folder, string user, string minVersion)
        {
            Port = port;
            Key = key;
            Folder = folder;
            _user = user;
            _minVersion = minVersion;
        }

        /// <summary>Answers the requests of one connection until the peer closes it.</summary>
        public void Serve(Socket socket, ManualResetEvent killed)
        {
            try
            {
                var comm = new KMSComm(socket, true);
                var list = new KMSParamList(comm, Folder, null, null);
                while (true)
                {
                    list.Receive();
                    int opCode = list.OpCode;
                    var request = new List<KMSParam>();
                    while (list.Count > 0) request.Add(list.Dequeue());
                    try
                    {
                        Answer(opCode, request, list);
                    }
                    catch (KMSException e)
                    {
                        list.Clear();
                        list.Enqueue(new KMSParam(list, e.ErrorCode));
                        list.Enqueue(new KMSParam(list, e.ErrorMessage, true));
                        list.Send(KMSOpcode.KMS_OPCODE_ERROR);
                    }
                    if (opCode == KMSOpcode.KMS_OPCODE_KIS_KILL)
                    {
                        killed.Set();
                        return;
                    }
                }
            }
            catch (KMSException)
            {
                // the peer closed the connection
            }
            finally
            {
                socket.Close();
            }
        }

        private void Answer(int opCode, List<KMSParam> request, KMSParamList reply)
        {
            switch (opCode)
            {
                case KMSOpcode.KMS_OPCODE_PING:
                case KMSOpcode.KMS_OPCODE_KIS_KILL:
                    break;
                case KMSOpcode.KMS_OPCODE_PINGEX:
                    if (request[0].GetStr(true) != Key)
                        throw new KMSException(KMSException.ERR_REQUESTBYWRONGUSER, "wrong key");
                    break;
                case KMSOpcode.KMS_OPCODE_BYPASS:
                    if ((_user != null && request[0].GetStr(true) != _user) || request[1].GetStr(true) != Key)
                        throw new KMSException(KMSException.ERR_REQUESTBYWRONGUSER, "wrong user or host key");
                    break;
                case KMSOpcode.KMS_OPCODE_AGENT_CALLTRANSACTION:
                    reply.Enqueue(new KMSParam(reply, Transaction(request[0].GetStr(true), Load(request[1].GetStr(true))), true));
                    break;
                case KMSOpcode.KMS_OPCODE_AGENT_DOWNLOADFILE:
                    var download = Download(request[0].GetStr(true), Load(request[1].GetStr(true)));
                    reply.Enqueue(new KMSParam(reply, download.Item1, true));
                    reply.Enqueue(new KMSParam(reply, download.Item2, download.Item3, download.Item4));
                    break;
                case KMSOpcode.KMS_OPCODE_AGENT_UPLOADFILE:
                    Load(request[1].GetStr(true));
                    var saved = request[2].GetFile(request[2].FileName);
                    reply.Enqueue(new KMSParam(reply, saved, true));
                    break;
                case KMSOpcode.KMS_OPCODE_ROUTER_CHECKSYSTEM:
                    reply.Enqueue(new KMSParam(reply, _minVersion, true));
                    break;
                case KMSOpcode.KMS_OPCODE_ROUTER_ALLOCRELAYSERVER:
                    reply.Enqueue(new KMSParam(reply, "127.0.0.1", true));
                    reply.Enqueue(new KMSParam(reply, 0));
                    reply.Enqueue(new KMSParam(reply, Port));
                    break;
                case KMSOpcode.KMS_OPCODE_ROUTER_GETMAINAGENTIDENTIFIER:
                    reply.Enqueue(new KMSParam(reply, Key, true));
                    break;
                case KMSOpcode.KMS_OPCODE_RELAY_GETLISTHOSTINFO:
                    reply.Enqueue(new KMSParam(reply, "<hostlist><host><hostkey>" + SecurityElementEscape(Key) + "</hostkey></host></hostlist>", true));
                    break;
                default:
                    throw new KMSException(KMSException.ERR_NOTEXISTREQTYPE, "unknown opcode " + opCode);
            }
            reply.Send(opCode);
        }

        private static string SecurityElementEscape(string s) => System.Security.SecurityElement.Escape(s);

        private static XmlDocument Load(string xml)
        {
            var doc = new XmlDocument { XmlResolver = null };
            try
            {
                doc.LoadXml(xml);
            }
            catch (XmlException)
            {
                throw new KMSException(KMSException.ERR_INVALIDXMLDOC, "invalid request xml");
            }
            return doc;
        }

        /// <summary>The full path of a path the client names, which must lie in the served folder.</summary>
        private string Resolve(string path)
        {
            var full = Path.GetFullPath(Path.IsPathRooted(path) ? path : Path.Combine(Folder, path));
            if (!(full + Path.DirectorySeparatorChar).StartsWith(Folder + Path.DirectorySeparatorChar))
                throw new KMSException(KMSException.ERR_UNAUTHORIZEDACCESS, "outside the served folder");
            return full;
        }

        /// <summary>The reply string, the file to send, its start offset and whether it is deleted once sent.</summary>
        private Tuple<string, string, long, bool> Download(string name, XmlDocument doc)
        {
            var path = Resolve(doc.SelectSingleNode("//filepath")?.InnerText ?? "");
            if (!File.Exists(path))
                throw new KMSException(KMSException.ERR_FILENOTFOUND1, "file not found");
            long.TryParse(doc.SelectSingleNode("//offset")?.InnerText, out var offset);
            if (name == "kms_download_thumbnail")
            {
                int.TryParse(doc.SelectSingleNode("//width")?.InnerText, out var width);
                int.TryParse(doc.SelectSingleNode("//height")?.InnerText, out var height);
                return Tuple.Create(name, Thumbnail(path, width, height), 0L, true);
            }
            return Tuple.Create(name, path, offset, false);
        }
    }
}
