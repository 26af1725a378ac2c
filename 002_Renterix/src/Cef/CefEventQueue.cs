using System;
using System.Diagnostics;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace Renterix.Cef
{
    /// <summary>
    /// A one-way queue of packets between two processes: a ring of capacity bytes in shared memory,
    /// after two counters (bytes written, bytes read). Each packet is its length and its serialized
    /// form. One side sends, the other receives.
    /// </summary>
    public abstract class CefEventQueue : IDisposable
    {
        const int HeaderSize = 16;
        readonly MemoryMappedFile file;
        readonly MemoryMappedViewAccessor view;
        protected readonly long Capacity;
        protected static readonly BinaryFormatter Formatter = new BinaryFormatter();

        internal CefEventQueue(string id, long capacity)
        {
            Capacity = capacity;
            file = SharedMemory.Open(id, HeaderSize + capacity);
            view = file.CreateViewAccessor();
            // Each end starts the queue empty, so nothing is left over from an earlier run.
            Written = 0;
            Read = 0;
        }

        protected long Written
        {
            get { return view.ReadInt64(0); }
            set { view.Write(0, value); }
        }

        protected long Read
        {
            get { return view.ReadInt64(8); }
            set { view.Write(8, value); }
        }

        /// <summary>
        /// Copies between bytes and the ring at a running position, wrapping at the end.
        /// </summary>
        protected void Copy(long position, byte[] bytes, bool toRing)
        {
            long start = position % Capacity;
            int first = (int)Math.Min(bytes.Length, Capacity - start);
            if (toRing)
            {
                view.WriteArray(HeaderSize + start, bytes, 0, first);
                view.WriteArray(HeaderSize, bytes, first, bytes.Length - first);
            }
            else
            {
                view.ReadArray(HeaderSize + start, bytes, 0, first);
                view.ReadArray(HeaderSize, bytes, first, bytes.Length - first);
            }
        }

        protected static bool WaitFor(Func<bool> ready, int timeoutMs)
        {
            var clock = Stopwatch.StartNew();
            while (!ready())
            {
                if (clock.ElapsedMilliseconds >= timeoutMs)
                    return false;
                Thread.Sleep(1);
            }
            return true;
        }

        public void Dispose()
        {
            view.Dispose();
            file.Dispose();
        }
    }

    public class CefEventSender : CefEventQueue
    {
        CefEventSender(string id, long capacity) : base(id, capacity)
        {
        }

        public static CefEventSender Create(string id, long capacity)
        {
            return new CefEventSender(id, capacity);
        }

        /// <summary>
        /// Waits up to timeoutMs for room; false if the packet was not queued.
        /// </summary>
        public bool Send(CefEventPacket packet, int timeoutMs)
        {
            byte[] body;
            using (var stream = new MemoryStream())
            {
                Formatter.Serialize(stream, packet);
                body = stream.ToArray();
            }
            long size = 4 + body.Length;
            if (size > Capacity || !WaitFor(() => Capacity - (Written - Read) >= size, timeoutMs))
                return false;
            long position = Written;
            Copy(position, BitConverter.GetBytes(body.Length), true);
            Copy(position + 4, body, true);
            Written = position + size;
            return true;
        }
    }

    public class CefEventReciever : CefEventQueue
    {
        CefEventReciever(string id, long capacity) : base(id, capacity)
        {
        }

        public static CefEventReciever Create(string id, long capacity)
        {
            return new CefEventReciever(id, capacity);
        }

        /// <summary>
        /// Waits up to timeoutMs for a packet; null if none came.
        /// </summary>
        public CefEventPacket Recieve(int timeoutMs)
        {
            if (!WaitFor(() => Written != Read, timeoutMs))
                return null;
            long position = Read;
            var length = new byte[4];
            Copy(position, length, false);
            var body = new byte[BitConverter.ToInt32(length, 0)];
            Copy(position + 4, body, false);
            Read = position + 4 + body.Length;
            using (var stream = new MemoryStream(body))
                return Formatter.Deserialize(stream) as CefEventPacket;
        }
    }
}
