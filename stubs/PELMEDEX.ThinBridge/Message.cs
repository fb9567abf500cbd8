// Stand-in for the bridge client's messages: a message is an id and a payload of bytes. The payload is
// written through its NotifierWriter (appending) and read through its one NotifierReader (which keeps its
// position). On the wire a uint is 4 bytes little-endian and a string is an int length (-1 for null)
// followed by that many bytes of UTF-8.
using System;
using System.IO;
using System.Text;

namespace PELMEDEX.ThinBridge
{
    public class Message
    {
        public Message()
            : this(0)
        {
        }

        internal Message(long id)
        {
            Id = id;
            Payload = new MessagePayload(new byte[0]);
        }

        public long Id { get; private set; }

        public MessagePayload Payload { get; private set; }

        /// <summary>The whole message: the id (8 bytes), then the payload's bytes.</summary>
        public byte[] ToArray()
        {
            MemoryStream data = new MemoryStream();
            data.Write(BitConverter.GetBytes(Id), 0, 8);
            byte[] payload = Payload.ToArray();
            data.Write(payload, 0, payload.Length);
            return data.ToArray();
        }

        /// <summary>Replaces this message with the one in the first length bytes of data (see ToArray).</summary>
        public void FromArray(byte[] data, int length)
        {
            if (data == null || length < 8 || length > data.Length)
            {
                throw new ArgumentException("The data does not hold a message.", "data");
            }
            Id = BitConverter.ToInt64(data, 0);
            byte[] payload = new byte[length - 8];
            Array.Copy(data, 8, payload, 0, payload.Length);
            Payload = new MessagePayload(payload);
        }
    }

    public class MessagePayload
    {
        private readonly MemoryStream _data = new MemoryStream();
        private NotifierReader _reader;
        private NotifierWriter _writer;

        internal MessagePayload(byte[] data)
        {
            _data.Write(data, 0, data.Length);
        }

        public NotifierReader Reader
        {
            get { return _reader ?? (_reader = new NotifierReader(_data)); }
        }

        public NotifierWriter Writer
        {
            get { return _writer ?? (_writer = new NotifierWriter(_data)); }
        }

        internal byte[] ToArray()
        {
            return _data.ToArray();
        }
    }

    public class NotifierReader
    {
        private readonly MemoryStream _data;
        private int _position;

        internal NotifierReader(MemoryStream data)
        {
            _data = data;
        }

        private byte[] Take(int count)
        {
            if (count < 0 || _position + count > _data.Length)
            {
                throw new EndOfStreamException("The payload ends before the value.");
            }
            byte[] bytes = new byte[count];
            Array.Copy(_data.GetBuffer(), _position, bytes, 0, count);
            _position += count;
            return bytes;
        }

        public uint ReadUInt32()
        {
            return BitConverter.ToUInt32(Take(4), 0);
        }

        internal int ReadInt32()
        {
            return BitConverter.ToInt32(Take(4), 0);
        }

        public string ReadString()
        {
            int length = ReadInt32();
            return length < 0 ? null : Encoding.UTF8.GetString(Take(length));
        }
    }

    public class NotifierWriter
    {
        private readonly MemoryStream _data;

        internal NotifierWriter(MemoryStream data)
        {
            _data = data;
        }

        private void Put(byte[] bytes)
        {
            _data.Seek(0, SeekOrigin.End);
            _data.Write(bytes, 0, bytes.Length);
        }

        public void Write(uint value)
        {
            Put(BitConverter.GetBytes(value));
        }

        internal void Write(int value)
        {
            Put(BitConverter.GetBytes(value));
        }

        public void Write(string value)
        {
            if (value == null)
            {
                Write(-1);
                return;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(value);
            Write(bytes.Length);
            Put(bytes);
        }
    }
}

namespace PELMEDEX.ThinBridge.Types
{
    /// <summary>Holds the namespace that the fax configuration library imports and takes nothing from.</summary>
    internal static class NamespaceMarker { }
}
