/*
 * Wraps a stream and encrypts on write or decrypts on read, one byte at a time, according to the
 * mode given to the constructor. Each byte is shifted by 200 plus its position in the base stream
 * and then XORed with the key byte at that position modulo 4; decryption undoes the XOR first and
 * then the shift. Reading must start at the same base offset as writing did.
 */
using System;
using System.IO;
 
namespace Crypt
{
  public class CryptStream : Stream
  {
    private Stream baseStream;
   
    private CryptMode mode;
   
    private long baseStreamLength=0;
   
    /// <summary>
    /// Only the low 32 bits of the 64-bit key are used, split into four bytes with the least
    /// significant first.
    /// </summary>
    private byte[] xorKey = new byte[4];
    public CryptStream(Stream stream, CryptMode mode, UInt64 xorKey)
    {
      this.baseStream = stream;
      this.mode = mode;
     
      this.xorKey[0]=(byte)(xorKey & 0xFF);
      this.xorKey[1]=(byte)((xorKey & 0xFF00) >> 8);
      this.xorKey[2]=(byte)((xorKey & 0xFF0000) >> 16);
      this.xorKey[3]=(byte)((xorKey & 0xFF000000) >> 24);

      // The length is captured once and used by Decrypt to clamp reads, so bytes added to the base
      // stream later are not read through this wrapper.
      this.baseStreamLength = baseStream.Length;
    }

    public override bool CanRead
    {
      get { return mode == CryptMode.Decrypt && baseStream.CanRead; }
    }

    public override bool CanSeek
    {
      get { return baseStream.CanSeek; }
    }

    public override bool CanWrite
    {
      get { return mode == CryptMode.Crypt && baseStream.CanWrite; }
    }

    public override long Length
    {
      get { return baseStream.Length; }
    }

    public override long Position
    {
      get { return baseStream.Position; }
      set { baseStream.Position = value; }
    }

    public override void Flush()
    {
      baseStream.Flush();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      return baseStream.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
      baseStream.SetLength(value);
    }
   
   
    public override int Read(byte[] buffer, int offset, int count)
    {
      int cryptCount = Decrypt(buffer, offset, count);
       
      return cryptCount;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      Crypt(buffer, offset, count);
    }


    private int Crypt(byte[] buffer, int offset, int count)
    {

      for(int i=0; i<count; i++)
      {
        // Position advances with each WriteByte, so every byte gets its own shift and key byte.
        // Example: at position 5, byte 10 becomes (10 + 200 + 5) mod 256 = 215, which is then
        // XORed with key byte 1.
        long curPos=Position;

        // 1. Read byte
        byte curByte = buffer[offset+i];

        // 2. Move byte +200 
        curByte = (byte)(curByte + 200 + curPos);

        // 3. XOR with value
        curByte = XorByte(curByte, curPos);

        // 4. Write byte
        baseStream.WriteByte(curByte);
      }

      return count;
    }

    private int Decrypt(byte[] buffer, int offset, int count)
    {
      if( (baseStreamLength - Position) < count)
      {
        count = (int)(baseStreamLength - Position);
      }

      for(int i=0; i<count; i++)
      {
        long curPos=Position;

        // 4. Read byte
        int readData = baseStream.ReadByte();

        if(readData == -1)
        {
          return i;
        }
        else
        {
          byte curByte = (byte)readData;

          // 3. XOR with value
          byte deCrypt = XorByte(curByte, curPos);

          // 2. Move byte -200
          deCrypt = (byte)(deCrypt - 200 - curPos);
         
          // 1. Write byte
          buffer[offset+i] = deCrypt;
        }
      }

      return count;
    }

    private byte XorByte(byte sourceByte, long position)
    {
      byte xorByte = xorKey[position%4];

      byte xoredByte = (byte)(sourceByte ^ xorByte);

      return xoredByte;
    }
  }
 
 
}
