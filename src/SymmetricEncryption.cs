/*
 * Encrypts and decrypts text with Rijndael in CBC mode, using a key derived from a passphrase and
 * a salt. Encrypt and Decrypt run the same steps in mirror order. Both turn the salt and IV into
 * ASCII bytes, derive keySize/8 key bytes with PasswordDeriveBytes and build a transform. Encrypt
 * then writes UTF-8 plaintext through a CryptoStream and Base64-encodes the result, while Decrypt
 * Base64-decodes and reads back through one. No state is kept between calls, so the decrypt side
 * must repeat every argument except the text exactly.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.IO;

namespace MelraBex
{
/// <summary>
/// This class uses a symmetric key algorithm (Rijndael/AES) to encrypt and 
/// decrypt data. As long as encryption and decryption routines use the same
/// parameters to generate the keys, the keys are guaranteed to be the same. 
/// </summary>
public class SymmetricEncryption
{
    /// <summary>
    /// Encrypts specified plaintext using Rijndael symmetric key algorithm
    /// and returns a base64-encoded result.
    /// </summary>
    /// <param name="plainText">
    /// Plaintext value to be encrypted.
    /// </param>
    /// <param name="passPhrase">
    /// Passphrase from which a pseudo-random password will be derived. The
    /// derived password will be used to generate the encryption key.
    /// </param>
    /// <param name="saltValue">
    /// Salt value used along with passphrase to generate password. The salt
    /// is treated as an ASCII string.
    /// </param>
    /// <param name="hashAlgorithm">
    /// Hash algorithm used to generate password.
    /// </param>
    /// <param name="passwordIterations">
    /// Number of iterations used to generate password.
    /// </param>
    /// <param name="initVector">
    /// Initialization vector (or IV). This value is required to encrypt the
    /// first block of plaintext data. For RijndaelManaged class IV must be 
    /// exactly 16 ASCII characters long.
    /// </param>
    /// <param name="keySize">
    /// Size of encryption key in bits. Allowed values are: 128, 192, and 256. 
    /// </param>
    /// <returns>
    /// Encrypted value formatted as a base64-encoded string.
    /// </returns>
    public static string Encrypt(string plainText,
                                 string passPhrase,
                                 string saltValue,
                                 string hashAlgorithm,
                                 int passwordIterations,
                                 string initVector,
                                 int keySize)
    {
        // Convert strings into byte arrays.
        // The init vector and salt are treated as ASCII strings.
        byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
        // Encoding.ASCII turns every non-ASCII character into '?', so two salts or IVs that differ
        // only in such characters give the same bytes and the same key. The IV bytes must match
        // the default 128-bit block size, 16 bytes, or CreateEncryptor throws. keySize is divided
        // by 8 with integer division, so 256 gives a 32-byte key, while a size other than 128, 192
        // or 256 yields a key length that RijndaelManaged rejects.
        byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);

        // Convert our plaintext into a UTF8-encoded byte array.
        byte[] plainTextBytes = System.Text.Encoding.UTF8.GetBytes(plainText);

        // First, we must create a password, from which the key will be derived.
        // This password will be generated from the specified passphrase and 
        // salt value. The password will be created using the specified hash 
        // algorithm. Password creation can be done in several iterations.
        PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase,
                                                               saltValueBytes,
                                                               hashAlgorithm,
                                                               passwordIterations);

        // Use the password to generate pseudo-random bytes for the encryption
        // key. Specify the size of the key in bytes (instead of bits).
        byte[] keyBytes = password.GetBytes(keySize / 8);

        // Create uninitialized Rijndael encryption object.
        RijndaelManaged symmetricKey = new RijndaelManaged();

        // Set encryption mode to Cipher Block Chaining (CBC).
        // Use default options for other symmetric key parameters.
        symmetricKey.Mode = CipherMode.CBC;

        // Generate encryptor from the existing key bytes and initialization 
        // vector. Key size will be defined based on the number of the key 
        // bytes.
        ICryptoTransform encryptor = symmetricKey.CreateEncryptor(keyBytes, initVectorBytes);

        // Define memory stream which will be used to hold encrypted data.
        MemoryStream memoryStream = new MemoryStream();

        // Define cryptographic stream (always use Write mode for encryption).
        CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);
        // Start encrypting.
        cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

        // Finish encrypting.
        cryptoStream.FlushFinalBlock();

        // Convert our encrypted data from a memory stream into a byte array.
        byte[] cipherTextBytes = memoryStream.ToArray();

        // Close both streams.
        memoryStream.Close();
        // With the default PKCS7 padding, the ciphertext is the plaintext rounded up to the next
        // multiple of 16 bytes, always adding at least one byte. "Hello, World!" is 13 UTF-8
        // bytes, which gives 16 bytes of ciphertext and 24 Base64 characters; 16 bytes of
        // plaintext would give 32. The bytes are taken with ToArray after FlushFinalBlock because
        // the last padded block is not written before that call.
        cryptoStream.Close();

        // Convert encrypted data into a base64-encoded string.
        string cipherText = Convert.ToBase64String(cipherTextBytes);

        // Return encrypted string.
        return cipherText;
    }

    /// <summary>
    /// Decrypts specified ciphertext using Rijndael symmetric key algorithm.
    /// </summary>
    /// <param name="cipherText">
    /// Base64-formatted ciphertext value.
    /// </param>
    /// <param name="passPhrase">
    /// Passphrase from which a pseudo-random password will be derived. The
    /// derived password will be used to generate the encryption key.
    /// </param>
    /// <param name="saltValue">
    /// Salt value used along with passphrase to generate password. The salt
    /// is treated as an ASCII string.
    /// </param>
    /// <param name="hashAlgorithm">
    /// Hash algorithm used to generate password.
    /// </param>
    /// <param name="passwordIterations">
    /// Number of iterations used to generate password.
    /// </param>
    /// <param name="initVector">
    /// Initialization vector (or IV). This value is required to encrypt the
    /// first block of plaintext data. For RijndaelManaged class IV must be
    /// exactly 16 ASCII characters long.
    /// </param>
    /// <param name="keySize">
    /// Size of encryption key in bits. Allowed values are: 128, 192, and 256. 
    /// </param>
    /// <returns>
    /// Decrypted string value.
    /// </returns>
    /// <remarks>
    /// Most of the logic in this function is similar to the Encrypt
    /// logic. In order for decryption to work, all parameters of this function
    /// - except cipherText value - must match the corresponding parameters of
    /// the Encrypt function which was called to generate the
    /// ciphertext.
    /// </remarks>
    public static string Decrypt(string cipherText,
                                 string passPhrase,
                                 string saltValue,
                                 string hashAlgorithm,
                                 int passwordIterations,
                                 string initVector,
                                 int keySize)
    {
        // Convert strings defining encryption key characteristics into byte
        // arrays. The init vector and salt are treated as ASCII strings.
        byte[] initVectorBytes = System.Text.Encoding.ASCII.GetBytes(initVector);
        // Text that is not valid Base64 makes FromBase64String throw FormatException, and nothing
        // here catches it. Each call derives the key again from its inputs, which is why matching
        // passphrase, salt, hash name, iteration count and key size reproduce the encryption key.
        // A mismatch usually shows up as a CryptographicException about invalid padding when the
        // stream is read, and otherwise as unreadable text.
        byte[] saltValueBytes = System.Text.Encoding.ASCII.GetBytes(saltValue);

        // Convert our ciphertext into a byte array.
        byte[] cipherTextBytes = Convert.FromBase64String(cipherText);

        // First, we must create a password, from which the key will be 
        // derived. This password will be generated from the specified 
        // passphrase and salt value. The password will be created using
        // the specified hash algorithm. Password creation can be done in
        // several iterations.
        PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase,
                                                               saltValueBytes,
                                                               hashAlgorithm,
                                                               passwordIterations);

        // Use the password to generate pseudo-random bytes for the encryption
        // key. Specify the size of the key in bytes (instead of bits).
        byte[] keyBytes = password.GetBytes(keySize / 8);

        // Create uninitialized Rijndael encryption object.
        RijndaelManaged symmetricKey = new RijndaelManaged();

        // Set encryption mode to Cipher Block Chaining (CBC).
        // Use default options for other symmetric key parameters.
        symmetricKey.Mode = CipherMode.CBC;

        // Generate decryptor from the existing key bytes and initialization 
        // vector. Key size will be defined based on the number of the key 
        // bytes.
        ICryptoTransform decryptor = symmetricKey.CreateDecryptor(keyBytes, initVectorBytes);

        // Define memory stream which holds the encrypted data.
        MemoryStream memoryStream = new MemoryStream(cipherTextBytes);

        // Define cryptographic stream (Read mode for decryption).
        CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

        // Since at this point we don't know what the size of decrypted data
        // will be, allocate the buffer long enough to hold ciphertext;
        // plaintext is never longer than ciphertext.
        byte[] plainTextBytes = new byte[cipherTextBytes.Length];

        // Start decrypting.
        int decryptedByteCount = 0;
        int bytesRead;
        while ((bytesRead = cryptoStream.Read(plainTextBytes, decryptedByteCount, plainTextBytes.Length - decryptedByteCount)) > 0)
            decryptedByteCount += bytesRead;

        // Close both streams.
        memoryStream.Close();
        // The buffer is as long as the ciphertext, but only the first decryptedByteCount bytes
        // hold plaintext once the padding is stripped. For the 16-byte ciphertext of "Hello,
        // World!" that count is 13, and the decode below uses it so the unused zero bytes at the
        // end are not turned into characters.
        cryptoStream.Close();

        // Convert decrypted data into a UTF8-decoded string.
        string plainText = System.Text.Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);

        // Return decrypted string.   
        return plainText;
    }

    /// <summary>
    /// Runs one round trip on the console and passes the same settings unchanged to both calls:
    /// SHA1 for the derivation, two iterations, a 16-character IV and a 256-bit key, which becomes
    /// 32 bytes. Because it is private, it can be called only from inside the class.
    /// </summary>
    private static void Test()
    {
        //
        // Demonstrates how to use the SymmetricEncryption class.
        //

        // Any plaintext message.
        string plainText = "Hello, World!"; // original plaintext

        // Encryption key password.
        string passPhrase = "<passphrase>";

        // Define salt value (can be any string).
        string saltValue = "<salt>";

        // Define hash algorithm to use.
        string hashAlgorithm = "SHA1";

        // Define number of iterations to perform when deriving a password.
        int passwordIterations = 2; // can be any number

        // Define init vector. 
        // It is required by Rijndael (AES) algorithm.
        string initVector = "@1B2c3D4e5F6g7H8"; // must be 16 bytes

        // Define encryption key size.
        int keySize = 256;

        // Display original plaintext value.
        Console.WriteLine(String.Format("Plaintext : {0}", plainText));

        // Encrypt plaintext.
        string cipherText = Encrypt(plainText,
                                    passPhrase,
                                    saltValue,
                                    hashAlgorithm,
                                    passwordIterations,
                                    initVector,
                                    keySize);

        // Display encrypted value.
        Console.WriteLine(String.Format("Encrypted : {0}", cipherText));

        // Decrypt cipherText.
        plainText = Decrypt(cipherText,
                            passPhrase,
                            saltValue,
                            hashAlgorithm,
                            passwordIterations,
                            initVector,
                            keySize);

        // Display decrypted value.
        Console.WriteLine(String.Format("Decrypted : {0}", plainText));
    }

}
}
