namespace Shared.Storage.DeviceInformation
{
    /// <summary>
    /// The installation's environment, stored once in the document database.
    /// </summary>
    public class EnvironmentDocument
    {
        /// <summary>
        /// Text, like the Timestamp column of the Documents table.
        /// </summary>
        public string EnvironmentId { get; set; }

        public string Timestamp { get; set; }
    }
}
