namespace RALBEVAN.RENNEDOR.Library_Objects
{
    /// <summary>
    /// One parsed entry from the header; Page stays zero unless the RALLAREX parse finds a memory page
    /// line.
    /// </summary>
    public class AddressDefinition
    {
        public uint Address;
        public string Name;
        public uint Page;
    }
}
