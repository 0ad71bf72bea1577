/*
 * EncryptDecrypt is its own inverse: one call changes a JSON save text and a second call restores
 * it.
 */
using Xunit;

[Collection("Engine")]
public class SaveFileTests
{
    [Fact]
    public void EncryptDecrypt_HidesTheTextAndGivesItBack()
    {
        string text = "{\"turn\":12,\"village\":\"Pips\"}";

        string hidden = EncryptorDecryptor.EncryptDecrypt(text);

        Assert.NotEqual(text, hidden);
        Assert.Equal(text, EncryptorDecryptor.EncryptDecrypt(hidden));
    }
}
