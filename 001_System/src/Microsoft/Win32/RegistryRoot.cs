namespace Microsoft.Win32
{
    /// <summary>
    /// The predefined registry keys a RegistryWatcher can watch under.
    /// </summary>
    public enum RegistryRoot
    {
        ClassesRoot,
        CurrentUser,
        LocalMachine,
        Users
    }

    /// <summary>
    /// The kind of change in a registry change record (the FILE_ACTION values).
    /// </summary>
    public enum RegistryChangeType
    {
        Added = 1,
        Removed = 2,
        Modified = 3
    }
}
