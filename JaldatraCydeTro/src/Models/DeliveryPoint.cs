/*
 * A delivery point as the service lists it: its name, QR code and address.
 */
namespace Jaldatra.CydeTro.Models
{
    public class DeliveryPoint
    {
        public string Name { get; set; }
        public string QrCode { get; set; }
        public string Address { get; set; }
    }
}
