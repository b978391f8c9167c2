
/*
 * Callbacks for a scanned QR code string and for a chosen delivery point.
 */
namespace Jaldatra.CydeTro.Models.Interfaces
{
    public interface IQRCodeRead
    {
        void OnQRCodeRead(string code);

        void OnDeliveryPointQRCodeSelected(DeliveryPoint deliveryPoint);
    }
}
