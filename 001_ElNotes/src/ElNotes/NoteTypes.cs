namespace ElNotes
{
    /// <summary>
    /// Kept as a byte: DataServiceStubDB narrows the stored type through byte.
    /// </summary>
    public enum NoteTypes : byte
    {
        Text,
        Audio
    }
}
