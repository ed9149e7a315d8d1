namespace medicine.Resources
{
    /// <summary>
    /// config.txt: the database connection, the prescription service's host[:port] and the
    /// e-invoice provider's scheme and host (EinvoiceHost, optional).
    /// </summary>
    public class ApplicationConfigs
    {
        public string Host { get; set; }
        public string Port { get; set; }
        public string Database { get; set; }
        public string UserId { get; set; }
        public string Password { get; set; }
        public string ApiHost { get; set; }
        public string EinvoiceHost { get; set; }
    }
}
