/*
 * Encrypts and decrypts strings with Rijndael, using one key and IV that the static constructor
 * loads from Base64 and that every call shares. mEncrypt turns text into ciphertext bytes through
 * mEncryptStringToBytes_AES and returns them as Base64. mDecrypt reverses this by Base64-decoding
 * its input and passing the bytes to mDecryptStringFromBytes_AES. Null or empty input gives an
 * empty string on both sides, and failures are rethrown as a plain Exception whose text holds the
 * method name, the thread name and the caught message.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading;
namespace UnmanagedExportLibrary1.eldenoClass
{
  internal class CCryptography
  {
    #region Private Fields
    private static byte[] fKey = null;
    private static byte[] fIV = null;
    #endregion

    #region Constructor & Destructor
    /// <summary>
    /// Runs once before the class is first used, so both public methods see the same key and IV.
    /// </summary>
    static CCryptography()
    {
      /** SECRET KEY USED FOR THIS APPLICATION */
      fKey = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
      fIV = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAA==");
    }
    #endregion

    #region Public Static Methods
    public static string mEncrypt(string paramString2Encrypt)
    {
      string lstrEncryptedString = string.Empty;

      try
      {
        // Null or empty input skips encryption and returns an empty string, which the private
        // helper would otherwise reject with ArgumentNullException.
        if (!string.IsNullOrEmpty(paramString2Encrypt))
        {
          byte[] lEncryptByteArray = mEncryptStringToBytes_AES(paramString2Encrypt, fKey, fIV);
          // For "abc", the writer emits 3 UTF-8 bytes, padding fills one 16-byte block, and Base64
          // of those 16 bytes gives 24 characters.
          lstrEncryptedString = Convert.ToBase64String(lEncryptByteArray);
        }
      }
      catch (Exception ex)
      {
        lstrEncryptedString = string.Empty;
        throw new Exception("ObbeZa.Class.CCryptography => mEncrypt() : ThreadName => " + Thread.CurrentThread.Name + ": Exception => " + ex.Message);
      }

      return lstrEncryptedString;
    }

    public static string mDecrypt(string paramString2Decrypt)
    {
      string lstrDecryptedString = string.Empty;

      // Malformed Base64, or bytes that do not decrypt under the shared key, end in the wrapped
      // exception below.
      if (!string.IsNullOrEmpty(paramString2Decrypt))
      {
        try
        {
          byte[] lDecryptByteArray = Convert.FromBase64String(paramString2Decrypt);
          lstrDecryptedString = mDecryptStringFromBytes_AES(lDecryptByteArray, fKey, fIV);
        }
        catch (Exception ex)
        {
          throw new Exception("ObbeZa.Class.CCryptography => mDecrypt() : ThreadName => " + Thread.CurrentThread.Name + ": Exception => " + ex.Message);
        }
      }

      return lstrDecryptedString;
    }
    #endregion


    #region Private Static Methods :: Encryption and Decryption
    private static byte[] mEncryptStringToBytes_AES(string paramString2Encrypt, byte[] paramKey, byte[] paramIV)
    {
      if (paramString2Encrypt == null || paramString2Encrypt.Length <= 0)
        throw new ArgumentNullException("plainText");
      if (paramKey == null || paramKey.Length <= 0)
        throw new ArgumentNullException("Key");
      if (paramIV == null || paramIV.Length <= 0)
        throw new ArgumentNullException("IV");

      MemoryStream memoryStream = null;
      CryptoStream cStream = null;
      StreamWriter sWriter = null;
      RijndaelManaged rijndael = null;

      try
      {
        rijndael = new RijndaelManaged();
        rijndael.Key = paramKey;
        rijndael.IV = paramIV;
        // Mode and padding are left at the RijndaelManaged defaults, so they match the decryptor
        // that is built the same way below.
        ICryptoTransform encryptor = rijndael.CreateEncryptor(rijndael.Key, rijndael.IV);
        memoryStream = new MemoryStream();

        cStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
        sWriter = new StreamWriter(cStream);
        // Nothing is flushed here; closing the writer in finally flushes it and closes the
        // CryptoStream, which writes the last padded block into memoryStream.
        sWriter.Write(paramString2Encrypt);
      }
      catch (Exception ex)
      {
        throw new Exception("ObbeZa.Class.CCryptography => mEncryptStringToBytes_AES() : ThreadName => " + Thread.CurrentThread.Name + ": Exception => " + ex.Message);
      }
      finally
      {
        // Closing runs from the writer outward, so buffered text reaches the crypto stream before
        // the memory stream closes.
        if (sWriter != null)
          sWriter.Close();
        if (cStream != null)
          cStream.Close();
        if (memoryStream != null)
          memoryStream.Close();
        if (rijndael != null)
          rijndael.Clear();
      }

      // MemoryStream.ToArray still returns the buffered bytes after Close, so the ciphertext is
      // read only once finally has completed it.
      return memoryStream.ToArray();
    }

    private static string mDecryptStringFromBytes_AES(byte[] paramEncryptedBytes, byte[] paramKey, byte[] paramIV)
    {
      if (paramEncryptedBytes == null || paramEncryptedBytes.Length <= 0)
        throw new ArgumentNullException("cipherText");
      if (paramKey == null || paramKey.Length <= 0)
        throw new ArgumentNullException("Key");
      if (paramIV == null || paramIV.Length <= 0)
        throw new ArgumentNullException("IV");

      MemoryStream memoryStream = null;
      CryptoStream cStream = null;
      StreamReader sReader = null;
      RijndaelManaged rijndael = null;
      string decryptedString = null;

      try
      {
        rijndael = new RijndaelManaged();
        rijndael.Key = paramKey;
        rijndael.IV = paramIV;

        ICryptoTransform decryptor = rijndael.CreateDecryptor(rijndael.Key, rijndael.IV);
        memoryStream = new MemoryStream(paramEncryptedBytes);
        // Read mode decrypts as the reader pulls bytes, and the padding is checked and stripped at
        // the end of the data.
        cStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

        sReader = new StreamReader(cStream);
        // The reader decodes as UTF-8 by default, matching the writer's default output.
        decryptedString = sReader.ReadToEnd();
      }
      catch (Exception ex)
      {
        throw new Exception("ObbeZa.Class.CCryptography => mDecryptStringFromBytes_AES() : ThreadName => " + Thread.CurrentThread.Name + ": Exception => " + ex.Message);
      }
      finally
      {
        if (sReader != null)
          sReader.Close();
        if (cStream != null)
          cStream.Close();
        if (memoryStream != null)
          memoryStream.Close();
        if (rijndael != null)
          rijndael.Clear();
      }

      return decryptedString;
    }
    #endregion
  }
}
