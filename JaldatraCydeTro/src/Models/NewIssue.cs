/*
 * Carries every value of a new occurrence in one object: the text, the resized photo and its file
 * name, an optional position and orientation, and the chosen category, type and quantity. The
 * constructor only copies its arguments into the matching properties.
 */
namespace Jaldatra.CydeTro.Models
{
    /// <summary>
    /// The occurrence prepared in the form, sent from the personal data page.
    /// </summary>
    public class NewIssue
    {
        public string Subject { get; set; }
        public string Message { get; set; }
        public byte[] ResizedImage { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// The position is double here, while SoapService takes decimal? for Latitude and
        /// Longitude, so the sender must convert it.
        /// </summary>
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public int CategoryID { get; set; }
        public int? Orientation { get; set; }
        public int TypeID { get; set; }
        public decimal? Quantity { get; set; }

        public NewIssue(string subject, string message, byte[] resizedImage, string fileName, double? latitude, double? longitude,
                        int categoryID, int? orientation, string platform, int typeID, decimal? quantity)
        {
            Subject = subject;
            Message = message;
            ResizedImage = resizedImage;
            FileName = fileName;
            Latitude = latitude;
            Longitude = longitude;
            CategoryID = categoryID;
            Orientation = orientation;
            TypeID = typeID;
            Quantity = quantity;
        }
    }
}
