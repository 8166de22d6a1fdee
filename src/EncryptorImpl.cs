using System;
using System.Text;

/// <summary>
/// Encodes small device files such as custominfo.txt: the text's UTF-8 bytes written as Base64.
/// It uses no key; Decrypt undoes Encrypt.
/// </summary>
public class EncryptorImpl : Encryptor
{
    public string Encrypt(string plainText)
    {
        return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
    }

    public string Decrypt(string cipherText)
    {
        return Encoding.UTF8.GetString(Convert.FromBase64String(cipherText.Trim()));
    }
}
