/*
 * Tests DefaultLogService end to end against the TDS listener. Each test instance starts a
 * SqlServerStandIn on a free loopback port and sets the passphrase variable. It builds the
 * DbProfile by piping a connection string through the openssl command line, so a passing run needs
 * openssl on the PATH and the profile decrypted with that same passphrase. The theory checks the
 * procedure name and parameters the listener recorded. The fact checks that an unreachable port
 * gives 0 rows and no exception.
 */
using GALBENO.Signup.Core.Domain;
using GALBENO.Signup.Core.Repositories;
using GALBENO.Signup.Core.Services;
using Microsoft.Extensions.Options;
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace GALBENO.Signup.Core.Tests
{
    public class LogServiceTests : IDisposable
    {
        private const string PASSPHRASE = "test-passphrase";
        /// <summary>
        /// xUnit makes a new instance for each test and disposes it after, so every test gets its
        /// own port and an empty Calls queue, which Assert.Single relies on.
        /// </summary>
        private readonly SqlServerStandIn server = new SqlServerStandIn(0);

        public LogServiceTests()
        {
            Environment.SetEnvironmentVariable(DefaultCryptoService.PASSPHRASE_VARIABLE, PASSPHRASE);
        }

        public void Dispose() => server.Dispose();

        // The DbProfile as a deployer makes it, with the openssl line from the README.
        private static string EncryptedProfile(int port)
        {
            var openssl = Process.Start(new ProcessStartInfo("openssl", $"enc -aes-256-cbc -pbkdf2 -a -A -pass pass:{PASSPHRASE}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            // Encrypt=False matches a listener that offers no TLS, and Connect Timeout=2 keeps the
            // unreachable-port test short.
            openssl.StandardInput.Write($"Server=127.0.0.1,{port};Encrypt=False;Connect Timeout=2");
            // Closing standard input ends openssl's input, so it writes its output and ReadToEnd
            // can return.
            openssl.StandardInput.Close();
            return openssl.StandardOutput.ReadToEnd();
        }

        private static Task<int> Log(int port, LogRequest request) =>
            new DefaultLogService(new RuntimeErrorRepository(Options.Create(new DataConnectionSettings() { DbProfile = EncryptedProfile(port) }))).Log(request);

        [Theory]
        [InlineData("disk is full", "Error", "disk is full")]
        [InlineData(null, "Info", "a comment")]
        public async Task Log_writes_the_message_through_the_stored_procedure(string exceptionMessage, string level, string description)
        {
            // With an exception, the expected level is Error and the description is the exception
            // message; without one, Info and the comment.
            int rows = await Log(server.Port, new LogRequest()
            {
                Comment = "a comment",
                Exception = exceptionMessage == null ? null : new InvalidOperationException(exceptionMessage),
                Path = "/signup/step2",
                UserID = 7,
                Method = typeof(LogServiceTests).GetMethod(nameof(Log_writes_the_message_through_the_stored_procedure))
            });

            Assert.Equal(1, rows);
            RpcCall call = Assert.Single(server.Calls);
            Assert.Equal("[dbo].[APH_logErrorLevel]", call.Procedure);
            Assert.Equal(description, call.Parameters["@errDesc"]);
            Assert.Equal(level, call.Parameters["@level"]);
            // The boxed value must be an Int32 for this to pass; ReadIntN gives Int32 only for a
            // 4-byte integer, and a boxed long 7 would not equal 7.
            Assert.Equal(7, call.Parameters["@userID"]);
            Assert.Equal("/signup/step2", call.Parameters["@path"]);
            Assert.Equal(nameof(Log_writes_the_message_through_the_stored_procedure), call.Parameters["@errMethod"]);
        }

        [Fact]
        public async Task Log_returns_0_when_the_database_cannot_be_reached()
        {
            // Starting and then stopping a listener on port 0 yields a port nothing listens on, so
            // the connect is refused and Log must report 0 rows.
            var unused = new TcpListener(IPAddress.Loopback, 0);
            unused.Start();
            int port = ((IPEndPoint)unused.LocalEndpoint).Port;
            unused.Stop();

            Assert.Equal(0, await Log(port, new LogRequest() { Comment = "a comment" }));
        }
    }
}
