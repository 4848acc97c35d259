/*
 * Resolves only the MessageEmitter name to a type and throws NotImplementedException for every
 * other name. Both getInstance overloads go through getClass and build the object with its
 * parameterless constructor. The logger and class loader arguments play no part in the result.
 */
using System;
using System.IO;
using Saxon.Ejava.lang;
using Saxon.Hej.lib;
using Saxon.Hej.serialize;

namespace Saxon.Impl.Helpers;

public class DynamicLoader : IDynamicLoader
{

    public void setClassLoader(ClassLoader classLoader) {
        // No-op
    }

    public Type getClass(string className, Logger traceOut, ClassLoader classLoader)  {
        if (className == "Saxon.Hej.serialize.MessageEmitter") {
            return typeof(MessageEmitter);
        }

        throw new NotImplementedException("Cannot load class " + className);

    }

    public object getInstance(string className, ClassLoader classLoader) {
        return Activator.CreateInstance(getClass(className, null, classLoader));
    }

    public object getInstance(string className, Logger traceOut, ClassLoader classLoader) {
        return getInstance(className, classLoader);
    }

    public Stream getResourceAsStream(string name) {
        throw new NotImplementedException("cannot load resource " + name);
    }
}
