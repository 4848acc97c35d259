namespace Saxon.Hej.z
{
    /// <summary>A map from ints to ints; looking up a missing key gives the map's default value.</summary>
    public interface IntToIntMap
    {
        int getDefaultValue();

        int get(int key);

        void put(int key, int value);

        int size();
    }
}
