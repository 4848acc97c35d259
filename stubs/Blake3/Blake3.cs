// Stand-in adapter: the BLAKE3 hasher that HashFn calls (initHash, update, doFinalize), handing the
// hashing on to the Blake3 NuGet package (whose own namespace is the global Blake3).
namespace Saxon;

/// <summary>An incremental BLAKE3 hash, in the manner of a message digest: initialize, update, finalize.</summary>
public sealed class Blake3
{
    private global::Blake3.Hasher hasher;

    private Blake3(global::Blake3.Hasher hasher) {
        this.hasher = hasher;
    }

    public static Blake3 initHash() => new Blake3(global::Blake3.Hasher.New());

    public void update(byte[] input) {
        hasher.Update(input);
    }

    /// <summary>Fills the output with the hash (32 bytes give the standard digest) and releases the hasher.</summary>
    public void doFinalize(byte[] output) {
        hasher.Finalize(output);
        hasher.Dispose();
    }
}
