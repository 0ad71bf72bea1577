using System.Text;

/// <summary>
/// Symmetric XOR transformation of text: applying it twice gives back the original text.
/// </summary>
public static class EncryptorDecryptor
{
    public static int key = 132890;

    public static string EncryptDecrypt(string textToEncrypt)
    {
        StringBuilder inputBuilder = new StringBuilder(textToEncrypt);
        StringBuilder outputBuilder = new StringBuilder(textToEncrypt.Length);

        for (int i = 0; i < textToEncrypt.Length; i++)
        {
            char c = inputBuilder[i];
            c = (char)(c ^ key);
            outputBuilder.Append(c);
        }

        return outputBuilder.ToString();
    }
}
