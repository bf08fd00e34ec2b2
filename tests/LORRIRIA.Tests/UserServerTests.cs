/*
 * Drives the user-server client against UserServerPeer, an in-process WebSocket server on a free
 * loopback port. Each test gets a new peer and a new UserServer, and the client signs in before
 * other requests. The peer records every frame it receives and answers known message types from
 * its public lists and dates. A test can override any reply, so tests set peer state first, call
 * the client, and then check either the client's results or the frames the peer saw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using LORRIRIA.Helpers;
using LORRIRIA.Interfaces;
using LORRIRIA.Interfaces.CloudEntities;
using LORRIRIA.UserServer;
using LORRIRIA.UserServer.Classes;
using LORRIRIA.UserServer.CloudManagers;
using LORRIRIA.UserServer.Income;
using LORRIRIA.UserServer.Outcome;
using LORRIRIA.UserServer.Outcome.AccountHistory;
using Moq;
using NUnit.Framework;

namespace LORRIRIA.Tests
{
    [TestFixture]
    public class UserServerTests
    {
        private UserServerPeer _peer;
        private UserServer.UserServer _server;

        [SetUp]
        public void SetUp()
        {
            _peer = new UserServerPeer();
            _server = new UserServer.UserServer();
        }

        [TearDown]
        public void TearDown()
        {
            _peer.Dispose();
        }

        /// <summary>
        /// Signs in at the peer's address as the one user the peer knows, with client version
        /// "1.0". The password parameter lets a test send a wrong one.
        /// </summary>
        private LoginResult SignIn(string password = "secret")
        {
            return _server.Login(_peer.Host, "trader", password, "1.0");
        }

        [Test]
        public void Login_RefusesBadCredentialsAndASubscriptionOutOfItsDates()
        {
            var connected = false;
            // The flag stays false unless Connected is raised, and none of the three refused
            // logins may raise it.
            _server.Connected += (s, e) => connected = true;
            StringAssert.Contains("incorrect", Assert.Throws<LoginException>(() => SignIn("wrong")).Message);

            // Start and End are read on every login reply, so changing them between attempts
            // affects the next sign-in. Here the subscription ended a day ago.
            _peer.Start = DateTime.UtcNow.AddDays(-30);
            _peer.End = DateTime.UtcNow.AddDays(-1);
            StringAssert.Contains("Valid time span", Assert.Throws<LoginException>(() => SignIn()).Message);

            // A subscription that only begins tomorrow is refused with a different message from
            // one that has ended.
            _peer.Start = DateTime.UtcNow.AddDays(1);
            _peer.End = DateTime.UtcNow.AddDays(30);
            StringAssert.Contains("cannot connect", Assert.Throws<LoginException>(() => SignIn()).Message);
            Assert.IsFalse(connected);
        }

        [Test]
        public void Login_GrantedInsideTheDatesConnectsTheUser()
        {
            var connected = false;
            _server.Connected += (s, e) => connected = true;

            var result = SignIn();

            Assert.IsTrue(connected);
            Assert.IsFalse(result.UpdateNeeded);
            Assert.AreEqual("trader@example.com", _server.UserEmail);
        }

        [Test]
        public void CloudItemsManager_SavesAnItemAndListsIt()
        {
            SignIn();
            var manager = new CloudItemsManager(_server);

            // The peer stores the item under a new GUID without its buffer and answers with Status
            // true.
            var saved = manager.UploadCloudItem(new CloudDescriptor { Name = "EURUSD H1", Extension = "stt", ItemType = ItemType.Template, Buffer = "<template/>" });
            // Asks only for templates, and the peer filters its items by the requested type.
            manager.UpdateCloudItemsList(new CloudDescriptor { ItemType = ItemType.Template, Extension = "stt" });

            Assert.IsTrue(saved.Status);
            var item = manager.CloudDescriptors.Single();
            Assert.AreEqual("EURUSD H1", item.Name);
            Assert.AreEqual(ItemType.Template, item.ItemType);
            Assert.AreEqual(_peer.Items.Single().ID, item.ID);
        }

        [Test]
        public void Email_IsAddedAndVerifiedWithTheSentCode()
        {
            SignIn();

            Assert.IsTrue(_server.AddEmail("second@example.com").Result.Status);
            // AddEmail made the peer save a random six-digit code for the address, and sending
            // that code back verifies it. Each .Result blocks until its task completes.
            Assert.IsTrue(_server.VerifyEmail("second@example.com", _peer.Codes["second@example.com"]).Result.Status);
        }

        [Test]
        public void ExpertWorkspaceManager_ListsTheServersWorkspaces()
        {
            SignIn();
            // UploadDate is in Unix milliseconds, so 86400000 is one day after the epoch. The
            // manager turns it into a DateTime and shows UserFullName as the workspace's User.
            _peer.Workspaces.Add(new Workspace { ID = "w1", Name = "Breakouts", UserFullName = "An Expert", UserLogin = "expert", Description = "H1 breakouts", UploadDate = 86400000 });
            var manager = new ExpertWorkspaceManager(_server);

            manager.UpdateExpertWorkspacesList();

            var workspace = manager.ExpertWorkspaces.Single();
            Assert.AreEqual("Breakouts", workspace.Name);
            Assert.AreEqual("An Expert", workspace.User);
            Assert.AreEqual(new DateTime(1970, 1, 2), workspace.UploadDate);
        }

        /// <summary>Replies whose fields don't parse fault the server's tasks; the managers give up at once.</summary>
        [Test]
        public void CloudAndWorkspaceManagers_ReturnNothingAtOnceOnAMalformedReply()
        {
            SignIn();
            // Each reply names the right message type, but holds a string where a status flag
            // belongs or an object where data is expected.
            _peer.RawReplies[CloudItemAddRequest.Type] = "{\"MsgType\":\"CloudItemAddResponse\",\"Status\":\"yes\"}";
            _peer.RawReplies[CloudItemRequest.Type] = "{\"MsgType\":\"CloudItemResponse\",\"Data\":{\"a\":1}}";
            _peer.RawReplies[ExpertWorkspaceAddRequest.Type] = "{\"MsgType\":\"ExpertWorkspaceAddResponse\",\"Status\":\"yes\"}";
            _peer.RawReplies[ExpertWorkspaceRequest.Type] = "{\"MsgType\":\"ExpertWorkspaceResponse\",\"Data\":{\"a\":1}}";
            var cloud = new CloudItemsManager(_server);
            var workspaces = new ExpertWorkspaceManager(_server);
            var item = new CloudDescriptor { ID = "i1", Name = "EURUSD H1", Extension = "stt", ItemType = ItemType.Template, Buffer = "<template/>" };
            var workspace = new ExpertWorkspace { ID = "w1", Name = "Breakouts", Description = "H1 breakouts" };
            // One stopwatch runs across both managers: the first must finish within 10 seconds and
            // both within 20, so neither may sit out a reply timeout.
            var watch = System.Diagnostics.Stopwatch.StartNew();

            Assert.IsNull(cloud.UploadCloudItem(item));
            Assert.IsEmpty(cloud.DownloadCloudItem(item));
            Assert.Less(watch.Elapsed, TimeSpan.FromSeconds(10), "the cloud items manager waited for its timeout");
            Assert.IsNull(workspaces.Upload("<workspace/>", workspace));
            Assert.IsEmpty(workspaces.Download(workspace));
            Assert.Less(watch.Elapsed, TimeSpan.FromSeconds(20), "the workspace manager waited for its timeout");
        }

        [Test]
        public void TradingAccountInfoManager_SkipsDemoAccountsAndSendsAtMostOnceAMinute()
        {
            SignIn();
            var accounts = new List<AccountParams>
            {
                new AccountParams { AccountID = "DEMO-1", IsDemo = true, IsConnected = true },
                new AccountParams { AccountID = "LIVE-1", IsConnected = true, Balance = 2500 },
            };
            // The mocked broker exposes one demo and one live account, both connected, in UTC, and
            // the container hands it out as the current broker.
            var broker = new Mock<IBroker>();
            broker.Setup(b => b.Accounts).Returns(accounts);
            broker.Setup(b => b.TimeZone).Returns(TimeZoneInfo.Utc);
            var container = new Mock<IBrokerContainer>();
            container.Setup(c => c.CurrentBroker).Returns(broker.Object);
            var manager = new TradingAccountInfoManager(_server, container.Object);
            // The minute timer's handler is private, so the test calls it by reflection rather
            // than waiting a minute.
            var minuteTick = typeof(TradingAccountInfoManager).GetMethod("UpdateaccountInfoByTimer", BindingFlags.Instance | BindingFlags.NonPublic);

            // Three update requests and two timer ticks must still produce only one account-info
            // push, and only for the live account.
            for (var i = 0; i < 3; i++)
                container.Raise(c => c.AccountUpdateNeaded += null, new AccountInfoEventArgs(null));
            minuteTick.Invoke(manager, new object[] { null, null });
            minuteTick.Invoke(manager, new object[] { null, null });
            manager.SendOpenPositions(accounts.Select(a => new Order { BrokerID = a.AccountID, Ticket = 7, Symbol = "EUR/USD", Size = 1000 }));

            // Polls until an open-positions update with positions arrives, and only the live
            // account's order may be in it. The info updates are then counted as received by that
            // moment.
            var positions = _peer.WaitFor<OpenPositionsUpdate>(p => p.Positions.Count > 0).Positions;
            Assert.AreEqual("LIVE-1", positions.Single().AccountID);
            var pushed = _peer.Received<TradingAccountInfoUpdate>();
            Assert.AreEqual(1, pushed.Count);
            Assert.AreEqual("LIVE-1", pushed[0].AccountID);
            Assert.AreEqual(2500, pushed[0].AccountEquityBalance);
        }

        /// <summary>
        /// The test's own user server on 127.0.0.1: a minimal RFC 6455 WebSocket server whose text
        /// frames carry the protocol's messages. It knows one user, "trader" with password "secret".
        /// </summary>
        internal sealed class UserServerPeer : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system pick a free port, and Host reads the chosen one back.
            /// </summary>
            private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
            /// <summary>
            /// Accepted connections are kept here so Dispose can close them.
            /// </summary>
            private readonly List<TcpClient> _clients = new List<TcpClient>();
            /// <summary>
            /// Every payload passed to Answer, in arrival order. It is locked because Serve tasks
            /// add to it while the test thread reads it.
            /// </summary>
            private readonly List<string> _frames = new List<string>();

            /// <summary>
            /// The subscription window sent in each login reply. By default it runs from a day ago
            /// to a day ahead, so a login is granted.
            /// </summary>
            public DateTime Start = DateTime.UtcNow.AddDays(-1);
            public DateTime End = DateTime.UtcNow.AddDays(1);
            public readonly List<CloudItem> Items = new List<CloudItem>();
            public readonly List<Workspace> Workspaces = new List<Workspace>();
            public readonly Dictionary<string, string> Codes = new Dictionary<string, string>();
            /// <summary>Request type to a reply's JSON, sent as it is instead of the usual answer.</summary>
            public readonly Dictionary<string, string> RawReplies = new Dictionary<string, string>();
            /// <summary>
            /// Passed unchanged into the login reply, and null unless a test sets them.
            /// </summary>
            public UserGroup[] Groups;
            public SubscriptionDates[] SubscriptionDates;

            public UserServerPeer()
            {
                // The listener starts before accepting, so the port is bound and Host is valid as
                // soon as the constructor returns.
                _listener.Start();
                Task.Run(() => Accept());
            }

            public string Host
            {
                get { return "ws://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/"; }
            }

            public List<T> Received<T>() where T : Message
            {
                // Picks the frames whose MsgType equals the requested class name, then reads each
                // one again as that type.
                lock (_frames)
                    return _frames.Where(f => JsonSerializeHelper.Deserialize<Message>(f).MsgType == typeof(T).Name).Select(JsonSerializeHelper.Deserialize<T>).ToList();
            }

            public T WaitFor<T>(Func<T, bool> match) where T : Message
            {
                // Polls every 20 ms for up to ten seconds. If nothing matches, a TimeoutException
                // named after the type ends the wait.
                var until = DateTime.UtcNow.AddSeconds(10);
                for (; DateTime.UtcNow < until; Thread.Sleep(20))
                {
                    var found = Received<T>().FirstOrDefault(match);
                    if (found != null)
                        return found;
                }
                throw new TimeoutException(typeof(T).Name);
            }

            private async void Accept()
            {
                try
                {
                    while (true)
                    {
                        // Each connection is served on its own task, so the loop can accept the
                        // next one. The loop ends when Dispose stops the listener and the pending
                        // accept throws.
                        var client = await _listener.AcceptTcpClientAsync();
                        lock (_clients)
                            _clients.Add(client);
                        _ = Task.Run(() => Serve(client.GetStream()));
                    }
                }
                catch (Exception)
                {
                    // The listener was stopped.
                }
            }

            private void Serve(Stream stream)
            {
                try
                {
                    var request = new StringBuilder();
                    // Reads the HTTP upgrade request one byte at a time until the blank line, so
                    // no byte of the first frame is taken along with the headers.
                    while (!request.ToString().EndsWith("\r\n\r\n"))
                        request.Append((char)Read(stream, 1)[0]);
                    var key = Regex.Match(request.ToString(), @"Sec-WebSocket-Key:\s*(\S+)").Groups[1].Value;
                    // The handshake reply is the base64 SHA-1 of the client's key joined to the
                    // WebSocket standard's fixed suffix.
                    var accept = Convert.ToBase64String(SHA1.Create().ComputeHash(Encoding.ASCII.GetBytes(key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
                    Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n"));

                    while (true)
                    {
                        var head = Read(stream, 2);
                        // The low seven bits of the second byte give the length. 126 means a
                        // 16-bit length follows and 127 a 64-bit one, read high byte first; for
                        // example, bytes 1 and 44 give 1*256+44 = 300.
                        long length = head[1] & 127;
                        if (length >= 126)
                            length = Read(stream, length == 126 ? 2 : 8).Aggregate(0L, (sum, b) => sum * 256 + b);
                        // Client frames carry a four-byte mask, and payload byte i is XORed with
                        // mask byte i % 4.
                        var mask = Read(stream, 4);
                        var payload = Read(stream, (int)length).Select((b, i) => (byte)(b ^ mask[i % 4])).ToArray();
                        // Opcode 8 in the low nibble is a close frame, which ends serving this
                        // connection.
                        if ((head[0] & 15) == 8)
                            return;

                        var reply = Answer(Encoding.UTF8.GetString(payload));
                        if (reply == null)
                            continue;
                        var data = Encoding.UTF8.GetBytes(reply);
                        // 0x81 marks a final text frame. Server frames are unmasked, so the length
                        // byte carries no mask bit.
                        var frame = new List<byte> { 0x81 };
                        // A length under 126 fits in one byte. Otherwise the frame writes 126 and
                        // then the length in two bytes, high byte first, so 300 becomes 126, 1,
                        // 44.
                        frame.AddRange(data.Length < 126 ? new[] { (byte)data.Length } : new byte[] { 126, (byte)(data.Length >> 8), (byte)data.Length });
                        frame.AddRange(data);
                        Write(stream, frame.ToArray());
                    }
                }
                catch (IOException)
                {
                    // The connection was closed.
                }
            }

            private string Answer(string frame)
            {
                lock (_frames)
                    _frames.Add(frame);
                // The client sends the SHA-256 hash of the password, so the peer compares against
                // the hash of its user's password.
                var type = JsonSerializeHelper.Deserialize<Message>(frame).MsgType;
                var known = SecurityHelper.HashSHA256("secret");

                string raw;
                // An override for this message type wins over every built-in answer, including
                // both login replies.
                if (RawReplies.TryGetValue(type, out raw))
                    return Pack(raw);

                // TryLogin only checks the credentials, while the full login also returns the
                // dates, email and groups.
                if (type == TryLoginRequest.Type)
                {
                    var request = JsonSerializeHelper.Deserialize<TryLoginRequest>(frame);
                    return JsonSerializeHelper.Serialize(new TryLoginResponse { Verified = request.Login == "trader" && request.Password == known });
                }
                if (type == LoginRequest.Type)
                {
                    var request = JsonSerializeHelper.Deserialize<LoginRequest>(frame);
                    return JsonSerializeHelper.Serialize(new LoginResponse
                    {
                        Verified = request.Login == "trader" && request.Password == known,
                        StartDate = UnixMilliseconds(Start),
                        EndDate = UnixMilliseconds(End),
                        Email = "trader@example.com",
                        Groups = Groups,
                        SubscriptionGroupDates = SubscriptionDates,
                    });
                }
                if (type == CloudItemAddRequest.Type)
                {
                    var request = JsonSerializeHelper.Deserialize<CloudItemAddRequest>(frame);
                    // The new item gets a fresh GUID and the current time as its upload date.
                    Items.Add(new CloudItem { ID = Guid.NewGuid().ToString(), Name = request.Name, Extension = request.Extension, Type = request.ItemType, UploadDate = UnixMilliseconds(DateTime.UtcNow) });
                    return JsonSerializeHelper.Serialize(new CloudItemAddResponse { Status = true });
                }
                if (type == CloudItemsRequest.Type)
                {
                    var request = JsonSerializeHelper.Deserialize<CloudItemsRequest>(frame);
                    return JsonSerializeHelper.Serialize(new CloudItemsResponse { ItemsType = request.ItemsType, Items = Items.Where(i => i.Type == request.ItemsType).ToList() });
                }
                if (type == EmailAddRequest.Type)
                {
                    var request = JsonSerializeHelper.Deserialize<EmailAddRequest>(frame);
                    // Random.Next excludes its upper bound, so codes run from 100000 to 999998. A
                    // second request for the same address replaces the earlier code.
                    Codes[request.Email] = new Random().Next(100000, 999999).ToString();
                    return JsonSerializeHelper.Serialize(new EmailAddResponse { Email = request.Email, Status = true });
                }
                if (type == EmailVerifyRequest.Type)
                {
                    var request = JsonSerializeHelper.Deserialize<EmailVerifyRequest>(frame);
                    string code;
                    // Verification fails if no code was issued for that address or if the code
                    // differs.
                    var verified = Codes.TryGetValue(request.Email, out code) && code == request.VerificationCode;
                    return JsonSerializeHelper.Serialize(new EmailVerifyResponse { Email = request.Email, Status = verified });
                }
                if (type == ExpertWorkspacesRequest.Type)
                    return JsonSerializeHelper.Serialize(new ExpertWorkspacesResponse { Workspaces = Workspaces });
                // Any other message type gets no reply, and Serve sends nothing back.
                return null;
            }

            /// <summary>A frame as JsonSerializeHelper writes one: the JSON GZip-compressed, in base64.</summary>
            private static string Pack(string json)
            {
                // The GZip stream is disposed before the buffer is read, so the compressed data is
                // complete.
                using (var packed = new MemoryStream())
                {
                    using (var zip = new System.IO.Compression.GZipStream(packed, System.IO.Compression.CompressionMode.Compress))
                    {
                        var bytes = Encoding.UTF8.GetBytes(json);
                        zip.Write(bytes, 0, bytes.Length);
                    }
                    return Convert.ToBase64String(packed.ToArray());
                }
            }

            private static long UnixMilliseconds(DateTime utc)
            {
                // Milliseconds since the Unix epoch. The input is treated as UTC without checking
                // its Kind.
                return (long)(utc - new DateTime(1970, 1, 1)).TotalMilliseconds;
            }

            private static byte[] Read(Stream stream, int count)
            {
                var buffer = new byte[count];
                // Stream.Read may return fewer bytes than asked, so the loop continues until the
                // count is met. Zero bytes means the other side closed, which becomes the
                // IOException that Serve catches.
                for (var read = 0; read < count; )
                {
                    var n = stream.Read(buffer, read, count - read);
                    if (n == 0)
                        throw new IOException("closed");
                    read += n;
                }
                return buffer;
            }

            private static void Write(Stream stream, byte[] bytes)
            {
                stream.Write(bytes, 0, bytes.Length);
            }

            public void Dispose()
            {
                // Stopping the listener faults the pending accept and so ends Accept, and closing
                // each client ends its connection.
                _listener.Stop();
                lock (_clients)
                    _clients.ForEach(c => c.Close());
            }
        }
    }
}
