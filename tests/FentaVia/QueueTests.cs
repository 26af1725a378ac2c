/*
 * Checks the queue pair and the parameter encoding in-process, with no renderer running. Both ends
 * of one queue are opened on the same fresh GUID with the same size argument, and packets carry
 * distinct contents so that order can be read back. The tests cover FIFO order over many packets,
 * refusal when full, an empty start after an earlier run, and that decoding accepts only encoded
 * parameters.
 */
using System;
using Renterix.Cef;
using Xunit;

namespace Tests.FentaVia
{
    public class QueueTests
    {
        static CefEventPacket Packet(string contents)
        {
            return new CefEventPacket { Type = CefEventType.BrowserEvent, Event = new BrowserEvent { EventType = BrowserEventTypes.NavigateToUrl, EventContents = contents } };
        }

        [Fact]
        public void PacketsKeepTheirOrderAcrossTheRingsEndAndAFullRingRefuses()
        {
            string id = Guid.NewGuid().ToString("N");
            using (var sender = CefEventSender.Create(id, 1000))
            using (var reciever = CefEventReciever.Create(id, 1000))
            {
                // On an empty queue, Recieve returns null once its 10 ms wait ends.
                Assert.Null(reciever.Recieve(10));
                // Forty packets pass through in pairs, far more than the 1 to 10 that fit at once
                // below, so the order check spans many trips around the ring.
                for (int round = 0; round < 20; round++)
                {
                    Assert.True(sender.Send(Packet("a" + round), 10));
                    Assert.True(sender.Send(Packet("b" + round), 10));
                    Assert.Equal("a" + round, ((BrowserEvent)reciever.Recieve(10).Event).EventContents);
                    Assert.Equal("b" + round, ((BrowserEvent)reciever.Recieve(10).Event).EventContents);
                }
                int sent = 0;
                // Sending repeats until a send fails within 10 ms, so a full ring makes Send
                // return false instead of overwriting or blocking.
                while (sender.Send(Packet("fill"), 10))
                    sent++;
                Assert.InRange(sent, 1, 10);
                // Taking one packet out frees room, so the next send must succeed again.
                Assert.NotNull(reciever.Recieve(10));
                Assert.True(sender.Send(Packet("room again"), 10));
            }
        }

        [Fact]
        public void ANewEndDropsWhatAnEarlierRunLeftInTheQueue()
        {
            string id = Guid.NewGuid().ToString("N");
            // The earlier sender writes one packet and is disposed; a receiver created afterwards
            // on the same ID must find the queue empty.
            using (var earlierRun = CefEventSender.Create(id, 1000))
                Assert.True(earlierRun.Send(Packet("stale"), 10));
            using (var reciever = CefEventReciever.Create(id, 1000))
                Assert.Null(reciever.Recieve(10));
        }

        [Fact]
        public void OnlyEncodedParametersDecode()
        {
            var parameters = new CefParameters { Width = 3, Height = 2, InitialUrl = "http://localhost/", MemoryFileID = "m", CefEventRecieverID = "r", CefEventSenderID = "s" };
            var decoded = CefParameters.DecodeFromBase64(parameters.EncodeToBase64());
            // TextureSize is Width × Height × 4: 3 × 2 × 4 = 24.
            Assert.Equal(24, decoded.TextureSize);
            Assert.Equal("http://localhost/", decoded.InitialUrl);
            // Text that is not base64, and base64 of bytes that are not parameters, both give null
            // rather than an exception.
            Assert.Null(CefParameters.DecodeFromBase64("not-parameters"));
            Assert.Null(CefParameters.DecodeFromBase64(Convert.ToBase64String(new byte[] { 1, 2, 3 })));
        }
    }
}
