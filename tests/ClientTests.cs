extern alias PxMeasure;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PxMeasure::PxDetector;
using PxMeasure::PxEthClientGeneral;
using PxMeasure::PxEthClientLib.DataClient;
using Xunit;
using static PxMeasure::PxEthClientLib.PxEthClient;

namespace PxVision.Tests
{
    /// <summary>
    /// 002's client library (PxMeasure) against the vision server, all on loopback.
    /// </summary>
    public class ClientTests
    {
        [Fact]
        public void NoServerGivesSendErrorAndDroppedReplyGivesReceiveError()
        {
            GetClient.Disconnect();
            Assert.Equal(PxEthClientResult.SendError, Filtering.ReadPar(out _));
            Assert.Equal(PxEthClientResult.SendError, BrightnessDetector.Get(out _));

            // A listener that takes the request and closes without a reply.
            TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            int Port = ((IPEndPoint)Listener.LocalEndpoint).Port;
            Thread Server = new Thread(() =>
            {
                using (TcpClient C = Listener.AcceptTcpClient()) C.GetStream().Read(new byte[64], 0, 64);
            });
            Server.Start();
            try
            {
                Assert.True(GetClient.Connect("127.0.0.1", Port));
                Assert.Equal(PxEthClientResult.ReceiveError, Filtering.ReadPar(out _));
                Assert.True(Server.Join(5000));
            }
            finally
            {
                GetClient.Disconnect();
                Listener.Stop();
            }
            Assert.False(GetClient.Connect("127.0.0.1", Port));
        }

        [Fact]
        public void EmptyListsAndBadRegionsAreRefusedBeforeSending()
        {
            GetClient.Disconnect();
            Assert.Equal(PxEthClientResult.NoObjectsConfigured, BrightnessDetector.SetPar(new BrightnessDetectorPar[0]));
            Assert.Equal(PxEthClientResult.NoObjectsConfigured, ObjectsAreaDetector.SetPar(null));
            Assert.Equal(PxEthClientResult.ParametersError, GrayDetector.SetPar(new[] { new GrayDetectorPar { ParRegion = new int[3] } }));
            Assert.Equal(PxEthClientResult.ParametersError, Filtering.SetPar(new FilterPar { FilterPosition = new byte[11] }));
        }
    }
}
