namespace ElNotes
{
    /// <summary>
    /// Storage kind kept in Settings.DBType: 0 opens DataServiceStubDB, 1 opens NoteDataService.
    /// </summary>
    public enum DBType
    {
        DBFile = 0,
        Folder = 1
    }
}
