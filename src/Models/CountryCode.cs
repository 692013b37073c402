namespace PauseIt.Models
{
    /// <summary>
    /// One entry of isd_country_code.json; the names are the file's keys.
    /// </summary>
    public class CountryCode
    {
        public string name { get; set; }

        public string dial_code { get; set; }

        public string code { get; set; }
    }
}
