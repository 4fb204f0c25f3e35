/*
 * Turns strings into Base64 text wrapping a GZip stream that has passed through CryptStream, and
 * back. Encryption compresses and then encrypts, decryption undoes this in reverse order, and both
 * sides must use the same key.
 */
using ICSharpCode.SharpZipLib.GZip;
using System;
using System.IO;
using System.Text;

namespace Crypt {

  public static class CryptUtils {

    // Получает зашифрованный (в т.ч. с помощью тривиального xor-а и +200) и сжатый поток и возвращает строку без архивации
    public static string DecryptString(string stringToDecrypt, UInt64 xorKey) {      
      Byte[] bytes2;//байты из полученной строки
      string output;

      // Input that isn't valid Base64 throws a FormatException before any decryption starts.
      bytes2 = Convert.FromBase64String(stringToDecrypt);

      using (var ms = new MemoryStream(bytes2)) {
        using (Stream cryptStream = new CryptStream(ms, CryptMode.Decrypt, xorKey)) {
          using (var gzip = new GZipInputStream(cryptStream)) {
            using (var reader = new StreamReader(gzip, Encoding.UTF8)) {
              output = reader.ReadToEnd();
            }
          }
        }
      }

      return output;
    }

    public static string EncryptString(string stringToEncrypt, UInt64 xorKey) {

      Byte[] rgbBytes = System.Text.Encoding.UTF8.GetBytes(stringToEncrypt);
      Byte[] encodedData;

      using (var ms = new MemoryStream()) {
        using (Stream cryptStream = new CryptStream(ms, CryptMode.Crypt, xorKey)) {
          // IsStreamOwner is false so disposing the GZip stream writes its trailer without closing
          // the crypt stream beneath it.
          using (var gzip = new GZipOutputStream(cryptStream) {
            IsStreamOwner = false
          }) {
            gzip.SetLevel(9);
            using (var streamSrc = new MemoryStream(rgbBytes)) {
              streamSrc.WriteTo(gzip);
            }
          }
        }

        // GetBuffer returns the whole internal buffer, which can be longer than the data written,
        // so only ms.Length bytes are copied.
        encodedData = new Byte[ms.Length];

        Buffer.BlockCopy(ms.GetBuffer(), 0, encodedData, 0, (int)ms.Length);
      }

      string result = Convert.ToBase64String(encodedData, 0, (int)encodedData.Length);
      return result;
    }
  }
}
