// Stand-in for the Kactus application server: answers net.tcp (.NET Message Framing, binary
// encoding with sessions) for the contract IKNmPacntWCF, one WCF session per connection.
using KNmPacntBD.ServiceReference;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Xml;

namespace KNmPacntWCF
{
    public static class Program
    {
        private const string Ns = "http://kactus";

        // dotnet run --project stubs/KNmPacntWCF -- PORT USER PASSWORD [IDLE_SECONDS]
        public static void Main(string[] args)
        {
            int port = Start(int.Parse(args[0]), args[1], args[2], args.Length > 3 ? int.Parse(args[3]) : 0);
            Console.WriteLine("Listening on net.tcp://127.0.0.1:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        // Listens on 127.0.0.1:port (0: a free port) and gives back the port.
        public static int Start(int port, string user, string password, int idleSeconds)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    client.ReceiveTimeout = idleSeconds * 1000;
                    new Thread(() => Serve(client, new Service(user, password))) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)listener.LocalEndpoint).Port;
        }

        private static void Serve(TcpClient client, Service service)
        {
            MessageEncoder encoder = new BinaryMessageEncodingBindingElement().CreateMessageEncoderFactory().CreateSessionEncoder();
            BufferManager buffers = BufferManager.CreateBufferManager(0, int.MaxValue);
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        switch (ReadByte(stream))
                        {
                            // A WCF service host answers an unsupported version, mode or encoding,
                            // or an unknown via, with a fault record. This stub reads these
                            // preamble fields and checks none of them.
                            case 0x00: ReadByte(stream); ReadByte(stream); break; // version
                            case 0x01: case 0x03: ReadByte(stream); break;         // mode, known encoding
                            case 0x02: stream.ReadExactly(new byte[ReadSize(stream)]); break; // via
                            case 0x0C: stream.WriteByte(0x0B); break;              // preamble end
                            case 0x06:                                            // sized envelope
                                byte[] data = new byte[ReadSize(stream)];
                                stream.ReadExactly(data);
                                Message request = encoder.ReadMessage(new ArraySegment<byte>(data), buffers, "application/soap+msbinsession1");
                                ArraySegment<byte> reply = encoder.WriteMessage(Dispatch(service, request), int.MaxValue, buffers);
                                stream.WriteByte(0x06);
                                int size = reply.Count;
                                for (; size >= 0x80; size >>= 7) stream.WriteByte((byte)(size | 0x80));
                                stream.WriteByte((byte)size);
                                stream.Write(reply);
                                break;
                            case 0x07: stream.WriteByte(0x07); return;             // end
                            // Any other record type closes the connection with no reply, an
                            // upgrade request included. A WCF host without that upgrade sends a
                            // fault record instead.
                            default: return;
                        }
                    }
                }
                catch (IOException)
                {
                    // closed by the client, or idle for IDLE_SECONDS
                }
            }
        }

        private static int ReadByte(Stream stream)
        {
            int b = stream.ReadByte();
            if (b < 0) throw new EndOfStreamException();
            return b;
        }

        private static int ReadSize(Stream stream)
        {
            int size = 0;
            for (int shift = 0; ; shift += 7)
            {
                int b = ReadByte(stream);
                size |= (b & 0x7F) << shift;
                if (b < 0x80) return size;
            }
        }

        private static Message Dispatch(Service service, Message request)
        {
            string action = request.Headers.Action;
            string name = action.Substring(action.LastIndexOf('/') + 1);
            Message reply;
            try
            {
                MethodInfo method = typeof(IKNmPacntWCF).GetMethod(name);
                ParameterInfo[] parameters = method.GetParameters();
                object[] args = new object[parameters.Length];
                XmlDictionaryReader reader = request.GetReaderAtBodyContents();
                reader.ReadStartElement(name, Ns);
                foreach (ParameterInfo p in parameters)
                    if (!p.IsOut) args[p.Position] = Serializer(p.ParameterType, p.Name).ReadObject(reader);
                if (name != "ProgramLogin" && !service.LoggedIn) throw new InvalidOperationException("Sesión no iniciada");
                object result = method.Invoke(service, BindingFlags.DoNotWrapExceptions, null, args, null);
                reply = Message.CreateMessage(request.Version, action + "Response", new Body(writer =>
                {
                    writer.WriteStartElement(name + "Response", Ns);
                    if (method.ReturnType != typeof(void)) Serializer(method.ReturnType, name + "Result").WriteObject(writer, result);
                    foreach (ParameterInfo p in parameters)
                        if (p.ParameterType.IsByRef) Serializer(p.ParameterType, p.Name).WriteObject(writer, args[p.Position]);
                    writer.WriteEndElement();
                }));
            }
            catch (Exception e)
            {
                reply = Message.CreateMessage(request.Version, new FaultCode("Receiver"), e.Message, action + "Response");
            }
            reply.Headers.RelatesTo = request.Headers.MessageId;
            return reply;
        }

        private static DataContractSerializer Serializer(Type type, string name)
        {
            return new DataContractSerializer(type.IsByRef ? type.GetElementType() : type, name, Ns, new[] { typeof(object[]) });
        }

        private class Body : BodyWriter
        {
            private readonly Action<XmlDictionaryWriter> write;

            public Body(Action<XmlDictionaryWriter> write) : base(true)
            {
                this.write = write;
            }

            protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
            {
                write(writer);
            }
        }
    }
}
