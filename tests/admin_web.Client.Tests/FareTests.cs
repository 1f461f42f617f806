/*
 * Drives the fare estimate page and the map search it relies on, signed in against the test
 * server. The first test picks a departure and a destination through the page's two autocompletes
 * and checks the fare result, the walking distance and the guide text. It then changes only the
 * destination and checks that a different total appears. The second test calls the map manager
 * directly to check keyword search and the road-to-lot address lookup.
 */
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using admin_web.Client.Pages.DortevexSettlement;
using AngleSharp.Dom;
using Bunit;
using MudBlazor;

namespace admin_web.Client.Tests
{
    public class FareTests : AppTest
    {
        /// <summary>
        /// Assert.Single makes the keyword itself part of the test: zero or several matches fail
        /// here, before the page is touched.
        /// </summary>
        private async Task<KakaoKeywordResult> Place(string keyword) => Assert.Single(await Get<IKakaoMapManager>().Search(keyword));

        /// <summary>
        /// Raises ValueChanged on the renderer's dispatcher, as a selection from the dropdown
        /// would, without typing or opening the popover.
        /// </summary>
        private static async Task Choose(IRenderedComponent<MudAutocomplete<KakaoKeywordResult>> search, KakaoKeywordResult place)
            => await search.InvokeAsync(() => search.Instance.ValueChanged.InvokeAsync(place));

        [Fact]
        public async Task TwoAddressesGiveTheirFareWithDetailsAndGuide()
        {
            await SignInAsync();
            RenderProviders();
            var cut = Render<PriceEstimate>();
            var searches = cut.FindComponents<MudAutocomplete<KakaoKeywordResult>>();
            // A local function rather than a variable, because each re-render can replace the
            // button element and a held reference would go stale.
            IElement Button() => cut.FindAll("button").Single(b => b.TextContent.Contains("요금산정"));

            await Choose(searches[0], await Place("서울시청"));
            // With only the departure chosen, the fare button stays disabled; it needs both ends.
            Assert.True(Button().HasAttribute("disabled"));
            await Choose(searches[1], await Place("강남역"));
            Button().Click();
            cut.WaitForAssertion(() => Assert.Contains("총요금:", cut.Markup));
            var near = cut.Markup;
            Assert.Contains("도보거리:", near);
            Assert.Contains("안내사항", near);
            Assert.Contains("출발지: 서울시청", near);

            // Only the destination changes, so any difference in the total comes from the new
            // destination alone.
            await Choose(searches[1], await Place("잠실역"));
            Button().Click();
            cut.WaitForAssertion(() => Assert.Contains("도착지: 잠실역", cut.Markup));
            // Compares fixed-width slices starting at the fare-total label, so the amounts after
            // the label decide the result.
            Assert.NotEqual(FareTotal(near), FareTotal(cut.Markup));
        }

        private static string FareTotal(string markup)
        {
            // IndexOf gives -1 when the label is missing, and Substring then throws instead of
            // returning a false match.
            var at = markup.IndexOf("총요금:", StringComparison.Ordinal);
            // Throws as well if fewer than 40 characters follow the label.
            return markup.Substring(at, 40);
        }

        [Fact]
        public async Task SearchMatchesPlacesByNameOrAddressAndUnknownAddressesHaveNoLotAddress()
        {
            await SignInAsync();
            var maps = Get<IKakaoMapManager>();

            var byName = Assert.Single(await maps.Search("잠실"));
            Assert.Equal("서울 송파구 올림픽로 265", byName.Address);
            // Matching on address text as well as name lets a district name find a place whose
            // name does not contain it.
            Assert.Contains(await maps.Search("중구"), p => p.PlaceName == "서울역");
            Assert.Empty(await maps.Search("없는장소"));

            var lot = await maps.RoadAddrToLotAddr(byName.Address);
            Assert.Equal(("서울", "송파구", "잠실동"), (lot.AddrDepth1, lot.AddrDepth2, lot.AddrDepth3));
            // An address the server cannot resolve surfaces as an exception, not as an empty
            // result.
            await Assert.ThrowsAnyAsync<HttpRequestException>(() => maps.RoadAddrToLotAddr("서울 어딘가 1"));
        }
    }
}
