namespace Saxon.Hej.s9api
{
    /// <summary>An action to be performed, for example when a destination is closed.</summary>
    public delegate void Action();
}
