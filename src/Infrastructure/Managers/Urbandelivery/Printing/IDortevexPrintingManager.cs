/*
 * Contract for invoice printing, which DortevexPrintingManager implements through browser JS
 * interop.
 */
using admin_web.Application.Responses.UrbanDelivery;

namespace admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing
{
    public interface IDortevexPrintingManager
    {
        Task PrintOrderInvoice(DortevexOrderResponse order);
    }
}
