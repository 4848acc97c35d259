namespace Saxon.Hej.pull
{
    /// <summary>The kinds of event a <see cref="PullProvider"/> delivers from <c>next()</c>.</summary>
    public enum PullEvent
    {
        START_DOCUMENT,
        END_DOCUMENT,
        START_ELEMENT,
        END_ELEMENT,
        TEXT,
        COMMENT,
        PROCESSING_INSTRUCTION,
        END_OF_INPUT
    }
}
