
/*
 * Callback contract through which an implementer learns which delivery point was clicked.
 */
namespace Jaldatra.CydeTro.Models.Interfaces
{
    public interface IDeliveryPointClickable
    {
        void OnDeliveryPointClicked(DeliveryPoint deliveryPoint);
    }
}
