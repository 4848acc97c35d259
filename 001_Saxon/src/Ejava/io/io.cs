namespace Saxon.Ejava.io {
/// <summary>
/// Releases resources; calling it again may have no effect.
/// </summary>
public interface Closeable {
    public void close();
}

public interface FilenameFilter {

    /// <summary>
    /// Returns true to keep the named entry in the listing of dir.
    /// </summary>
    bool accept(File dir, string name);
   
}

/**
 * Abstraction of java.io.OutputStream, as far as needed by Saxon.
 * There are two distinct reasons for defining this. First, it allows better control over the methods that are provided,
 * as well as over their semantics. Second, in the case of methods that return instances of java.io.InputStream or
 * java.io.OutputStream, the Java implementation can return objects of a subclass of the abstract Java class. These Saxon
 * InputStream and OutputStream indirections allow these objects to implement wrappings or different behaviours in Saxon,
 * while still implementing the abstract Java class.
 * (Saxon only fakes some abstract Java classes that are directly or indirectly used in the public API. Compiler-generated
 * code sometimes requires additional "real" abstract classes to be implemented. These only need to implement the functionality
 * that is used in the public API.)
 */

public interface OutputStream {
    
    /// <summary>
    /// Pushes any buffered bytes to the target before close.
    /// </summary>
    public void flush();

    void close();
}
}
