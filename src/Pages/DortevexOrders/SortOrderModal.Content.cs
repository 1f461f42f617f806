/*
 * Builds the delivery part of the sort-order dialog with RenderTreeBuilder calls instead of
 * markup. Each field shows a value read from _sortJobModel or a component field at render time and
 * reports edits through a setter method. A change therefore appears only once that setter has
 * updated the state. The text fields share AddTextField.
 */
using admin_web.Application.Responses.UrbanDelivery;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace admin_web.Client.Pages.DortevexOrders
{
    public partial class SortOrderModal
    {
        /// <summary>
        /// The delivery fields: the phone picks one of the number's past addresses (or a new one), the address comes
        /// from the keyword search, and the rest are typed.
        /// </summary>
        private void BuildDialogContent(RenderTreeBuilder builder)
        {
            // Sequence numbers here must stay literal constants that rise through the method. Gaps
            // such as 10 to 20 are allowed, but reusing or computing a number breaks how Blazor
            // diffs the tree between renders.
            builder.OpenComponent<MudText>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)RenderDeliveryHeader);
            builder.CloseComponent();

            builder.OpenComponent<MudAutocomplete<DortevexOrderAddrResponse>>(2);
            builder.AddAttribute(3, "Label", "전화번호");
            builder.AddAttribute(4, "Value", DeliveryAddrSearchResult);
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create<DortevexOrderAddrResponse>(this, SetDeliveryAddrSearchResult));
            builder.AddAttribute(6, "SearchFunc", (Func<string, CancellationToken, Task<IEnumerable<DortevexOrderAddrResponse>>>)((value, _) => OrderAddrSearch(value)));
            builder.AddAttribute(7, "ToStringFunc", (Func<DortevexOrderAddrResponse, string>)AddrToString);
            builder.AddAttribute(8, "ItemTemplate", (RenderFragment<DortevexOrderAddrResponse>)AddrItemTemplate);
            // With CoerceValue off, typed text that matches no item does not become the value, so
            // the value changes only when an item is picked.
            builder.AddAttribute(9, "CoerceValue", false);
            builder.CloseComponent();

            // The lambda is passed as For so MudBlazor can link the field to that model property
            // for validation; the current value is passed separately.
            AddTextField(builder, 10, "이름", () => _sortJobModel.DeliveryName, _sortJobModel.DeliveryName, SetDeliveryName);

            builder.OpenComponent<MudAutocomplete<KakaoKeywordResult>>(20);
            builder.AddAttribute(21, "Label", "주소 검색");
            builder.AddAttribute(22, "Value", _deliveryKeyword);
            builder.AddAttribute(23, "ValueChanged", EventCallback.Factory.Create<KakaoKeywordResult>(this, DeliveryChanged));
            // Address candidates come from _kakaoMapManager.Search, and picking one calls
            // DeliveryChanged. The cancellation token is dropped here, as it is in the phone
            // search.
            builder.AddAttribute(24, "SearchFunc", (Func<string, CancellationToken, Task<IEnumerable<KakaoKeywordResult>>>)(async (keyword, _) => await _kakaoMapManager.Search(keyword)));
            builder.AddAttribute(25, "ToStringFunc", (Func<KakaoKeywordResult, string>)KeywordToString);
            builder.AddAttribute(26, "ItemTemplate", (RenderFragment<KakaoKeywordResult>)KeywordItemTemplate);
            builder.CloseComponent();

            builder.OpenComponent<MudText>(27);
            builder.AddAttribute(28, "Typo", Typo.caption);
            // Joins the three lot-address parts with spaces as they stand at this render; null
            // parts leave only the separating spaces.
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(text =>
                text.AddContent(30, $"{_sortJobModel.DeliveryLotAddr1} {_sortJobModel.DeliveryLotAddr2} {_sortJobModel.DeliveryLotAddr3}")));
            builder.CloseComponent();

            AddTextField(builder, 31, "상세주소", () => _sortJobModel.DeliveryAddr2, _sortJobModel.DeliveryAddr2, SetDeliveryAddr2);
            AddTextField(builder, 32, "회사", () => _sortJobModel.DeliveryCompany, _sortJobModel.DeliveryCompany, SetDeliveryCompany);
            AddTextField(builder, 33, "직업", () => _sortJobModel.DeliveryJob, _sortJobModel.DeliveryJob, SetDeliveryJob);
            AddTextField(builder, 34, "별칭", () => _sortJobModel.DeliveryAlias, _sortJobModel.DeliveryAlias, SetDeliveryAlias);
        }

        private void AddTextField(RenderTreeBuilder builder, int sequence, string label, System.Linq.Expressions.Expression<Func<string>> field, string value, Action<string> setValue)
        {
            // The region opens a fresh sequence space, so the inner numbers 0 to 5 can repeat for
            // every field as long as each caller passes a different sequence.
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudTextField<string>>(0);
            // Immediate makes ValueChanged fire on every keystroke rather than when the field
            // loses focus.
            builder.AddAttribute(1, "Immediate", true);
            builder.AddAttribute(2, "For", field);
            builder.AddAttribute(3, "Label", label);
            builder.AddAttribute(4, "Value", value);
            // Passing this as the receiver makes the component re-render after setValue runs.
            builder.AddAttribute(5, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
