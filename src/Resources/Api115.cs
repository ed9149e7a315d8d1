using RestSharp;

namespace medicine.Resources
{
    /// <summary>
    /// Client of the prescription service at ApiHost.
    /// </summary>
    public static class Api115
    {
        /// <summary>
        /// HTTP GET; returns the body text.
        /// </summary>
        public static string Gethtml(string url)
        {
            var client = new RestClient();
            var response = client.Execute(new RestRequest(url, Method.Get));
            return response.Content;
        }
    }
}
