/*
 * Recovers hidden strings at run time by XOR-ing every character with one mask built from a
 * 16-byte key read from an embedded resource. The resource name is itself rebuilt by XOR-ing a
 * short character array with a fixed value. One shared key table is created in a static
 * constructor.
 */
using System.IO;
using System.Reflection;

internal sealed class RuntimeDecrypt
{
    private delegate string ResourceNameProvider();

    /// <summary>
    /// The first call creates the shared key table, which loads the key.
    /// </summary>
    public static string Decrypt(string value, int seed) => KeyTable.Instance.Decrypt(value, seed);

    public static string GetResourceName()
    {
        var chars = "-\u0010\u0003?".ToCharArray();
        var index = chars.Length;
        // Walks from the last character to the first, XOR-ing each with 104; applying the same XOR
        // again restores the input.
        while ((index = index - 1) >= 0)
        {
            chars[index] = (char)(chars[index] ^ 104);
        }

        return new string(chars);
    }

    private sealed class KeyTable
    {
        private static readonly ResourceNameProvider resourceNameProvider;
        public static readonly KeyTable Instance;

        static KeyTable()
        {
            // Must come before the instance is created, because the private constructor calls this
            // provider.
            resourceNameProvider = new ResourceNameProvider(GetResourceName);
            Instance = new KeyTable();
        }
        private byte[] key;

        private KeyTable()
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceNameProvider());
            // If the resource is absent, key stays null and Decrypt cannot use it.
            if (stream != null)
            {
                key = new byte[16];
                stream.Read(key, 0, key.Length);
            }
        }

        public string Decrypt(string value, int seed)
        {
            var index = value.Length;
            var chars = value.ToCharArray();
            while ((index = index - 1) >= 0)
            {
                // seed & 15 keeps the index within the 16-byte key, e.g. seed 18 gives 18 & 15 =
                // 2, so every character is XOR-ed with key[2] | 18.
                chars[index] = (char)(chars[index] ^ (key[seed & 15] | seed));
            }

            return new string(chars);
        }
    }
}
