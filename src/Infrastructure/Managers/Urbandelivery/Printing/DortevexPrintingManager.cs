/*
 * Renders an order as a small HTML invoice table and passes that markup to the page's printInvoice
 * function over JS interop, so printing depends on that script being present. InvoiceHtml is
 * static and needs no JS runtime, so the markup can be built on its own.
 */
using System.Net;
using admin_web.Application.Responses.UrbanDelivery;
using Microsoft.JSInterop;

namespace admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing
{
    /// <summary>
    /// Prints an order's invoice through the browser's print (the page script printInvoice).
    /// </summary>
    public class DortevexPrintingManager : IDortevexPrintingManager
    {
        private readonly IJSRuntime _jsRuntime;

        public DortevexPrintingManager(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }

        public async Task PrintOrderInvoice(DortevexOrderResponse order)
        {
            await _jsRuntime.InvokeVoidAsync("printInvoice", InvoiceHtml(order));
        }

        public static string InvoiceHtml(DortevexOrderResponse order)
        {
            // Every value is HTML-encoded and null becomes empty, so text containing < or & shows
            // literally instead of becoming markup.
            static string H(object value) => WebUtility.HtmlEncode(value?.ToString() ?? "");
            // A null address still produces both cells, only empty, because every member read is
            // null-conditional.
            static string Addr(DortevexOrderAddrResponse a) => $"<td>{H(a?.first_name)}<br>{H(a?.mobile_phone)}</td><td>{H(a?.address)} {H(a?.address2)}<br>({H(a?.lot_address_1)} {H(a?.lot_address_2)} {H(a?.lot_address_3)})</td>";
            return $"<h2>송장 {H(order.order_id)}</h2><table border=\"1\" cellspacing=\"0\" cellpadding=\"6\">"
                + $"<tr><th>보내는 분</th>{Addr(order.PickAddr)}</tr>"
                + $"<tr><th>받는 분</th>{Addr(order.DeliveryAddr)}</tr>"
                + $"<tr><th>상품</th><td colspan=\"2\">{H(order.Packing?.text)} ({H(order.Packing?.ptype)})</td></tr>"
                + $"<tr><th>메모</th><td colspan=\"2\">{H(order.memo)}</td></tr></table>";
        }
    }
}
