/*
 * Renders the price-estimate search card: two keyword address searches, a fare label and the fare
 * input grid, all inside a MudCard built with RenderTreeBuilder calls. The chosen places are held
 * in Source and Dest and change only through SetSource and SetDest. FareLabel and BuildFareInput
 * supply the rest of the card.
 */
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace admin_web.Client.Pages.DortevexSettlement
{
    public partial class PriceEstimate
    {
        /// <summary>
        /// The source and destination searches, then the fare with its 요금산정 button.
        /// </summary>
        private void BuildSearchPanel(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudCard>(13);
            builder.AddAttribute(14, "Elevation", 25);
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(card =>
            {
                card.OpenComponent<MudCardContent>(16);
                card.AddAttribute(17, "ChildContent", (RenderFragment)(content =>
                {
                    // Each search sits in its own region, numbered 18 and 19, so AddKeywordSearch
                    // can reuse its inner numbers 0 to 6; the components after the searches
                    // continue at 40.
                    AddKeywordSearch(content, 18, "출발지", Source, SetSource);
                    AddKeywordSearch(content, 19, "도착지", Dest, SetDest);
                    content.OpenComponent<MudText>(40);
                    content.AddAttribute(41, "Class", "mt-5");
                    content.AddAttribute(42, "ChildContent", FareLabel);
                    content.CloseComponent();
                    content.OpenComponent<MudGrid>(45);
                    content.AddAttribute(46, "ChildContent", (RenderFragment)BuildFareInput);
                    content.CloseComponent();
                }));
                card.CloseComponent();
            }));
            builder.CloseComponent();
        }

        private void AddKeywordSearch(RenderTreeBuilder builder, int sequence, string label, KakaoKeywordResult value, Action<KakaoKeywordResult> setValue)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudAutocomplete<KakaoKeywordResult>>(0);
            builder.AddAttribute(1, "Label", label);
            builder.AddAttribute(2, "Value", value);
            // The callback's receiver is this component, so it re-renders after setValue stores
            // the choice.
            builder.AddAttribute(3, "ValueChanged", EventCallback.Factory.Create(this, setValue));
            // Suggestions come from _kakaoMapManager.Search for each query. The cancellation token
            // that MudAutocomplete supplies is not passed on.
            builder.AddAttribute(4, "SearchFunc", (Func<string, CancellationToken, Task<IEnumerable<KakaoKeywordResult>>>)(async (keyword, _) => await _kakaoMapManager.Search(keyword)));
            builder.AddAttribute(5, "ToStringFunc", (Func<KakaoKeywordResult, string>)KeywordToString);
            builder.AddAttribute(6, "ItemTemplate", (RenderFragment<KakaoKeywordResult>)KeywordItemTemplate);
            builder.CloseComponent();
            builder.CloseRegion();
        }
    }
}
