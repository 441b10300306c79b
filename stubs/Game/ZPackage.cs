// Stand-in for the game's assembly: ZPackage, a binary buffer written and read in order (plain, only what Larder calls).
using System;
using System.IO;
using System.Text;

public class ZPackage
{
    public MemoryStream m_stream = new MemoryStream();
    public BinaryWriter m_writer;
    public BinaryReader m_reader;

    public ZPackage()
    {
        m_writer = new BinaryWriter(m_stream, Encoding.UTF8);
        m_reader = new BinaryReader(m_stream, Encoding.UTF8);
    }

    public ZPackage(byte[] data) : this()
    {
        m_writer.Write(data);
        m_stream.Position = 0;
    }

    public ZPackage(string base64) : this(Convert.FromBase64String(base64))
    {
    }

    public void Write(long data) => m_writer.Write(data);
    public void Write(int data) => m_writer.Write(data);
    public void Write(uint data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(bool data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data);

    public void Write(ZDOID id)
    {
        m_writer.Write(id.m_userID);
        m_writer.Write(id.m_id);
    }

    public long ReadLong() => m_reader.ReadInt64();
    public int ReadInt() => m_reader.ReadInt32();
    public uint ReadUInt() => m_reader.ReadUInt32();
    public float ReadSingle() => m_reader.ReadSingle();
    public bool ReadBool() => m_reader.ReadBoolean();
    public string ReadString() => m_reader.ReadString();
    public ZDOID ReadZDOID() => new ZDOID(ReadLong(), ReadUInt());

    public byte[] GetArray()
    {
        m_writer.Flush();
        return m_stream.ToArray();
    }

    public string GetBase64() => Convert.ToBase64String(GetArray());

    public int Size() => (int)m_stream.Length;

    public void SetPos(int pos) => m_stream.Position = pos;
}
