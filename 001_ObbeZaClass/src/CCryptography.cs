/*
 * Turns strings into Base64 ciphertext and back with RijndaelManaged, using one key and IV that
 * the static constructor decodes once and every call shares. mEncrypt and mDecrypt skip null or
 * empty input, convert between Base64 and bytes, and hand the byte work to two private stream
 * helpers. Encryption writes text through a StreamWriter into a CryptoStream over a MemoryStream.
 * Decryption reads it back through a StreamReader over a CryptoStream, so both sides must keep the
 * same encoding and cipher settings. Failures are rethrown as a plain Exception naming the class,
 * method and thread.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.IO;
using System.Threading;

namespace ObbeZa.Class
{
    public class CCryptography
    {
        #region Atributs

        private const string THISNAMESPACE = "ObbeZa.Class.CCryptography";
        /// <summary>
        /// Fills in as "&lt;class&gt; =&gt; &lt;method&gt; : ThreadName =&gt; &lt;thread name&gt;:
        /// Exception =&gt; &lt;message&gt;". Only the message of the caught exception is kept, not
        /// the exception itself.
        /// </summary>
        private const string EXCEPTIONTHREADTEMPLATE = "{0} => {1} : ThreadName => {2}: Exception => {3}";

        /// <summary>
        /// These are static and set once, so every mEncrypt and mDecrypt in the process uses the
        /// same key and IV. Text encrypted here can only be decrypted with the same values.
        /// </summary>
        private static Byte[] fKey;
        private static Byte[] fIV;
        #endregion

        #region Default builder

        static CCryptography()
        {
            fKey = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAAA=");
            fIV = Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAA==");
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Returns "" for null or empty input instead of throwing. Otherwise it returns the
        /// ciphertext bytes as a Base64 string.
        /// </summary>
        public static String mEncrypt(String paramString2Encrypt)
        {
            String lEncryptedString = String.Empty;

            try
            {
                if (!String.IsNullOrEmpty(paramString2Encrypt))
                {
                    //Encrypt
                    byte[] lEncryptedArray = mEncryptStringToBytes_AES(paramString2Encrypt, fKey, fIV);
                    lEncryptedString = Convert.ToBase64String(lEncryptedArray);
                }
            }
            catch (Exception eExcepcion)
            {
                lEncryptedString = String.Empty;
                throw new Exception(String.Format(EXCEPTIONTHREADTEMPLATE, THISNAMESPACE, "mEncrypt()", Thread.CurrentThread.Name, eExcepcion.Message));
            }

            return lEncryptedString;
        }

        /// <summary>
        /// Expects Base64 produced by mEncrypt. Bad Base64 raises a FormatException and a wrong key
        /// or damaged data raises a CryptographicException; both are rethrown wrapped.
        /// </summary>
        public static String mDecrypt(String paramString2Decrypt)
        {
            String lDecryptedString = String.Empty;
            if (!String.IsNullOrEmpty(paramString2Decrypt))
            {
                try
                {
                    //Byte array to decrypt
                    byte[] lEncryptedArray = Convert.FromBase64String(paramString2Decrypt);

                    //Decrypt
                    lDecryptedString = mDecryptStringFromBytes_AES(lEncryptedArray, fKey, fIV);
                }
                catch (Exception eExcepcion)
                {
                    // Errors from the private helper already arrive wrapped, so the message nests
                    // the template twice: the mDecrypt line followed by the helper's line.
                    throw new Exception(String.Format(EXCEPTIONTHREADTEMPLATE, THISNAMESPACE, "mDecrypt()", Thread.CurrentThread.Name, eExcepcion.Message));
                }
            }

            return lDecryptedString;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Encrypts one non-empty string and returns the raw cipher bytes. The length checks mean
        /// an empty string also throws ArgumentNullException, although mEncrypt never passes one.
        /// </summary>
        private static byte[] mEncryptStringToBytes_AES(string paramString2Encrypt, byte[] paramKey, byte[] paramIV)
        {
            if (paramString2Encrypt == null || paramString2Encrypt.Length <= 0)
                throw new ArgumentNullException("plainText");
            if (paramKey == null || paramKey.Length <= 0)
                throw new ArgumentNullException("Key");
            if (paramIV == null || paramIV.Length <= 0)
                throw new ArgumentNullException("IV");

            MemoryStream lMemoryStream = null;
            CryptoStream lCryptoStream = null;
            StreamWriter lStreamWriter = null;
            RijndaelManaged lRijndaelManaged = null;

            try
            {
                // Create a RijndaelManaged object
                // with the specified key and IV.
                lRijndaelManaged = new RijndaelManaged();
                lRijndaelManaged.Key = paramKey;
                lRijndaelManaged.IV = paramIV;

                // Create an encryptor to perform the stream transform.
                ICryptoTransform lICryptoTransform = lRijndaelManaged.CreateEncryptor(lRijndaelManaged.Key, lRijndaelManaged.IV);

                // Create the streams used for encryption.
                lMemoryStream = new MemoryStream();
                lCryptoStream = new CryptoStream(lMemoryStream, lICryptoTransform, CryptoStreamMode.Write);
                // The StreamWriter uses its default UTF-8 encoding. mDecryptStringFromBytes_AES
                // reads the bytes back with a StreamReader, which defaults to the same encoding.
                lStreamWriter = new StreamWriter(lCryptoStream);

                // Write all data to the stream.
                lStreamWriter.Write(paramString2Encrypt);
            }
            catch (Exception eExcepcion)
            {
                throw new Exception(String.Format(EXCEPTIONTHREADTEMPLATE, THISNAMESPACE, "mEncryptStringToBytes_AES()", Thread.CurrentThread.Name, eExcepcion.Message));
            }
            finally
            {
                // Clean things up.

                // Close the streams.
                if (lStreamWriter != null)
                    lStreamWriter.Close();
                // Closing the StreamWriter above flushes its text into the CryptoStream and closes
                // it. That writes the final padded block and closes the MemoryStream too, so these
                // later closes find the streams already closed.
                if (lCryptoStream != null)
                    lCryptoStream.Close();
                // MemoryStream.ToArray still returns the contents after Close. That is why the
                // return after this finally can still read the ciphertext.
                if (lMemoryStream != null)
                    lMemoryStream.Close();

                // Clear the RijndaelManaged object.
                if (lRijndaelManaged != null)
                    lRijndaelManaged.Clear();
            }

            // Return the encrypted bytes from the memory stream.
            return lMemoryStream.ToArray();
        }

        /// <summary>
        /// Decrypts the whole byte array and returns the text. It throws ArgumentNullException on
        /// null or empty input and on a missing key or IV.
        /// </summary>
        private static string mDecryptStringFromBytes_AES(byte[] paramEncryptedBytes, byte[] paramKey, byte[] paramIV)
        {
            // Check arguments.
            if (paramEncryptedBytes == null || paramEncryptedBytes.Length <= 0)
                throw new ArgumentNullException("cipherText");
            if (paramKey == null || paramKey.Length <= 0)
                throw new ArgumentNullException("Key");
            if (paramIV == null || paramIV.Length <= 0)
                throw new ArgumentNullException("IV");

            // Declare the streams used
            // to decrypt to an in memory
            // address, the RijndaelManaged
            // object handling the decryption
            // and the decrypted string.
            MemoryStream lMemoryStream = null;
            CryptoStream lCryptoStream = null;
            StreamReader lStreamReader = null;
            RijndaelManaged lRijndaelManaged = null;
            string lDecryptedString = null;

            try
            {
                // Create a RijndaelManaged object
                // with the specified key and IV.
                lRijndaelManaged = new RijndaelManaged();
                lRijndaelManaged.Key = paramKey;
                lRijndaelManaged.IV = paramIV;

                // Create a decrytor to perform the stream transform.
                ICryptoTransform lICryptoTransform = lRijndaelManaged.CreateDecryptor(lRijndaelManaged.Key, lRijndaelManaged.IV);

                // Create the streams used for decryption.
                lMemoryStream = new MemoryStream(paramEncryptedBytes);
                lCryptoStream = new CryptoStream(lMemoryStream, lICryptoTransform, CryptoStreamMode.Read);
                // ReadToEnd pulls every block through the CryptoStream. Padding is checked at the
                // last block, so corrupt data fails here rather than at construction.
                lStreamReader = new StreamReader(lCryptoStream);

                // Read the decrypted bytes from the 
                // decrypting stream and place them 
                // in a string.
                lDecryptedString = lStreamReader.ReadToEnd();
            }
            catch (Exception eExcepcion)
            {
                throw new Exception(String.Format(EXCEPTIONTHREADTEMPLATE, THISNAMESPACE, "mDecryptStringFromBytes_AES()", Thread.CurrentThread.Name, eExcepcion.Message));
            }
            finally
            {
                // Clean things up.

                // Close the streams.
                if (lStreamReader != null)
                    lStreamReader.Close();
                if (lCryptoStream != null)
                    lCryptoStream.Close();
                if (lMemoryStream != null)
                    lMemoryStream.Close();

                // Clear the RijndaelManaged object.
                if (lRijndaelManaged != null)
                    lRijndaelManaged.Clear();
            }

            return lDecryptedString;
        }
        #endregion
    }
}
