// Stand-in adapter: the BLAKE3 hasher that HashFn calls (initHash, update, doFinalize), handing the
// hashing on to the Blake3 NuGet package.
extern alias Blake3Lib;

namespace Saxon.Impl.Helpers;

/// <summary>An incremental BLAKE3 hash, in the manner of a message digest: initialize, update, finalize.</summary>
public sealed class Blake3
{
    private Blake3Lib::Blake3.Hasher hasher;

    private Blake3(Blake3Lib::Blake3.Hasher hasher) {
        this.hasher = hasher;
    }

    public static Blake3 initHash() => new Blake3(Blake3Lib::Blake3.Hasher.New());

    public void update(byte[] input) {
        hasher.Update(input);
    }

    /// <summary>Fills the output with the hash (32 bytes give the standard digest) and releases the hasher.</summary>
    public void doFinalize(byte[] output) {
        hasher.Finalize(output);
        hasher.Dispose();
    }
}
