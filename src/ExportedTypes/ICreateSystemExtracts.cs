namespace torneTec.SystemDesk.Components.SystemExtract.ExportedTypes
{
    /// <summary>
    /// The contract under which the system extract part is published.
    /// </summary>
    public interface ICreateSystemExtracts
    {
        /// <summary>
        /// Creates and exports a System Extract.
        /// </summary>
        /// <param name="callingSystem">The System from which the extract shall be created</param>
        void CreateSystemExtract(object callingSystem);
    }
}
