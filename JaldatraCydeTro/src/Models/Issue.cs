namespace Jaldatra.CydeTro.Models
{
    /// <summary>
    /// An occurrence as the service returns it; the position comes as text (invariant culture).
    /// </summary>
    public class Issue
    {
        public int ID { get; set; }
        public string Message { get; set; }
        public string ParentName { get; set; }
        public string TypeName { get; set; }
        public decimal? Quantity { get; set; }
        public string Latitude { get; set; }
        public string Longitude { get; set; }
        public string StateName { get; set; }
        public bool? Delivered { get; set; }
        public string PhotoThumbnailUrl { get; set; }
    }
}
