/*
 * Shows a page of orders waiting for assignment in a table beside a Google map, with one numbered
 * marker for each order that has delivery coordinates. The table drives loading: its ServerData
 * callback calls ServerReload, which fetches the page through the order manager, keeps it in
 * _pagedData and then rebuilds the markers and bounds from that page. Refresh asks the table to
 * reload, and is reached from the REFRESH button, the partner switch and a background loop that
 * ticks every 30 seconds. The table and map exist only after the first render, when reference
 * captures assign _table and map1; Dispose stops the loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MudBlazor;
using System.Net.Http.Json;
using System.Net.Http;
using admin_web.Client.Infrastructure.Managers.Identity.Account;
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using System.Security.Claims;
using System.Threading;
using GoogleMapsComponents;
using GoogleMapsComponents.Maps;
using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
using System.ComponentModel.DataAnnotations;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
using System.Collections;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
using admin_web.Client.Infrastructure.Managers.Identity.Users;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
using System.Diagnostics.Metrics;
using admin_web.Shared.Wrapper;
using Microsoft.AspNetCore.Components;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Web;
using Blazored.LocalStorage;
using admin_web.Client.Infrastructure.Managers.Interceptors;
using admin_web.Client.Infrastructure.Managers.Preferences;
using admin_web.Client.Infrastructure.Authentication;
using admin_web.Client.Shared.Components;
using admin_web.Application.Responses.UrbanDelivery;
using System.Net.Http.Headers;
 

namespace admin_web.Client.Pages.DortevexMonitoring
{
    /// <summary>
    /// Both attributes apply together, so a user must be signed in and must also satisfy the named
    /// policy before the page at the route below is shown.
    /// </summary>
    [Authorize]
    [Authorize(Policy = "Permissions.Products.View")]
    [Route("/dortevex_monitoring/monitoringmap")]
    public class MonitoringMap : ComponentBase,IDisposable
    {

        [Inject] private IKakaoMapManager _kakaoMapManager { get; set; }
        [Inject] private IDortevexPrintingManager _dortevexPrintingManager { get; set; }

        [Inject] private IDortevexPolicyManager _dortevexPolicyManager { get; set; }
        [Inject] private IDortevexSettlementManager _dortevexSettlementManager { get; set; }

        [Inject] private IDortevexOrderManager _dortevexOrderManager { get; set; }
        [Inject] private IDortevexPartnerManager _dortevexPartnerManager { get; set; }

        [Inject] private IDortevexUserManager _dortevexUserManager { get; set; }
        [Inject] private IJSRuntime _jsRuntime { get; set; }
        
        [Inject]
        private ILocalStorageService _localStorage { get; set; }
        [Inject]
        private IUserManager _userManager { get; set; }
        [Inject]
        private ClientPreferenceManager _clientPreferenceManager { get; set; }
        [Inject]
        private IHttpInterceptorManager _interceptor { get; set; }
        [Inject]
        private HttpClient _httpClient { get; set; }
        [Inject]
        private IDialogService _dialogService { get; set; }
        [Inject]
        private ISnackbar _snackBar { get; set; }
        [Inject]
        private IAuthorizationService _authorizationService { get; set; }
        [Inject]
        private BlazorHeroStateProvider _stateProvider { get; set; }

        [Inject]
        private NavigationManager _navigationManager { get; set; }
        [Inject]
        private IAccountManager _accountManager { get; set; }
        [Inject]
        private IAuthenticationManager _authenticationManager { get; set; }

        /// <summary>
        /// Read by the auto refresh loop. The initial true matches the switch's Value.
        /// </summary>
        bool _autoRefresh = true;
        /// <summary>
        /// Assigned by the reference capture in BuildRenderTree. Refresh reloads through it, and
        /// the table's reload is what leads back into ServerReload.
        /// </summary>
        MudTable<DortevexMonitoringOrderResponse> _table;

        /// <summary>
        /// The last page loaded without error. RefreshMarker builds one marker per item from it, so
        /// markers always follow the newest successful load.
        /// </summary>
        IEnumerable<DortevexMonitoringOrderResponse> _pagedData;
        /// <summary>
        /// Total across all pages as reported by the server, not the size of _pagedData; the table
        /// uses it for its pager.
        /// </summary>
        int _totalItems;
        bool _viewPartners = false;
        private bool _loaded;
         

        /// <summary>
        /// Set by the reference capture of the GoogleMap component during rendering. Its JsRuntime
        /// and InteropObject are used for every marker, info window, pan and fit.
        /// </summary>
        GoogleMap map1;
        /// <summary>
        /// Built once in OnInitialized and handed to the GoogleMap component as its Options when
        /// the page renders.
        /// </summary>
        MapOptions mapOptions;               
        /// <summary>
        /// Covers the positions of the current markers. RefreshMarker replaces it with a new empty
        /// instance, AddMarker_Items extends it with each marker, and FitBound reads it.
        /// </summary>
        LatLngBounds bounds;

        /// <summary>
        /// Holds the markers currently on the map, so ClearMarker can detach each one before a new
        /// set is drawn.
        /// </summary>
        Stack<GoogleMapsComponents.Maps.Marker> markers = new Stack<GoogleMapsComponents.Maps.Marker>();
        List<string> _events = new List<string>();

        private int Height = 700;

        /// <summary>
        /// Raised by one for each marker created and never reset, so each new marker is stacked
        /// above all those made before it, across refreshes as well.
        /// </summary>
        public int ZIndex { get; set; }

        [Inject] public IJSRuntime JsObjectRef { get; set; }

        /// <summary>
        /// The GoogleMap reference and its JS runtime are only available after rendering, so the
        /// first bounds object is created here instead of in OnInitialized.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // As the map is fully initialized, we can obtain a new LatLngBounds.
            if (firstRender)
            {
               // JS initialization after DOM has been rendered
               bounds = await LatLngBounds.CreateAsync(map1.JsRuntime);
            }
        }





        /// <summary>
        /// Shared by the auto refresh loop and Dispose; canceling it is the only way the loop
        /// stops.
        /// </summary>
        CancellationTokenSource cancellationToken = new CancellationTokenSource();

        /// <summary>
        /// Cancel comes before Dispose because canceling an already disposed source throws. The
        /// null-conditional calls make the method tolerate a missing source.
        /// </summary>
        public void Dispose()
        {
            cancellationToken?.Cancel();
            cancellationToken?.Dispose();
        }

        Task taskAutoRefresh;
        protected override void OnInitialized()
        {
            // The token is copied out once so the loop and Task.Run both observe the same source
            // that Dispose cancels.
            var token = cancellationToken.Token;
            // The loop has no exit condition of its own. When the token is canceled, the pending
            // Task.Delay throws and the task ends. The first refresh comes only after 30 seconds,
            // by which point the map options below have been set.
            taskAutoRefresh = Task.Run(async () =>
            {
                while (true)
                {
                    await Task.Delay(TimeSpan.FromSeconds(30), token);
                    // The flag is checked only when a tick comes due, so turning auto refresh back
                    // on does not restart the 30 second timer; the next reload happens at the
                    // following tick.
                    if (_autoRefresh)
                    {
                        await Refresh();
                    }
                }
            }, token);

            // The view starts at zoom 13 on the fixed centre in the literal, with Street View
            // control hidden and the road map type.
            mapOptions = new MapOptions()
            {
                StreetViewControl = false,
                Zoom = 13,



                Center = new LatLngLiteral()
                {
                    Lat = 37.5698808,
                    Lng = 127.006488
                },
                MapTypeId = GoogleMapsComponents.Maps.MapTypeId.Roadmap,

                Styles =      new GoogleMapsComponents.Maps.MapTypeStyle[]
                {
                    new MapTypeStyle()
                    {
                        // This first rule hides every feature and label. The rules after it switch
                        // selected feature types back on and restyle them, because later entries
                        // in the styles array override earlier ones for the features they match.
                        featureType = "all", elementType = "all", stylers = new[] { new { visibility = "off" } }
                    },

                    new MapTypeStyle()
                    {
                        featureType = "administrative", elementType = "geometry", stylers = new  object[]  { new { weight = "0.5"  },new { visibility = "on" } }
                    },
                    new MapTypeStyle()
                    {
                        featureType = "administrative", elementType = "labels", stylers = new[] { 
                            new { visibility = "simplified" } 
                        }
                    },
                    
                    new MapTypeStyle()
                    {
                        featureType = "administrative", elementType = "labels.text", stylers = new object[] {
                            new { lightness = "-50" },
                            new { saturation = "-50" }
                        }
                    },                   

                   
                    new MapTypeStyle()
                    {
                        featureType = "administrative.neighborhood", elementType = "labels.text", stylers = new object[] { new { color= "#009aff"  },                       new { saturation= "25" },

                            new { lightness = "0" },
                            new { visibility = "simplified" },
                            new { gamma = "1" }
                        }
                    },
                    
                    
                    new MapTypeStyle()
                    {
                        featureType = "landscape", elementType = "geometry", stylers = new object[] {
                            new { saturation = "0" },
                            new { lightness = "100" },
                            new { gamma = "2.31" },
                            new { visibility = "on" },
                        }
                    },
                    new MapTypeStyle()
                    {
                        featureType = "landscape", elementType = "labels", stylers = new object[] {
                            new { lightness = "20" },

                            new { visibility = "simplified" },
                            new { gamma = "1" }
                        }
                    },
                     
 new MapTypeStyle()
                    {
                        featureType = "landscape", elementType = "labels.text.fill", stylers = new object[] {
                            new { saturation = "-100" },
                            new { lightness = "-100" }
                        }
                    } ,

new MapTypeStyle()
                    {
                        featureType = "landscape", elementType = "labels.text.stroke", stylers = new[] {
                            new { visibility = "off" }
                        }
                    },
                    

                     

                    new MapTypeStyle()
                    {
                        featureType = "landscape.man_made", elementType = "all", stylers = new[] {
                            new { visibility = "simplified" }
                        }
                    } ,


                     new MapTypeStyle()
                    {
                        featureType = "poi", elementType = "all", stylers = new [] {
                            new { visibility = "off" }
                        }
                    },

                    new MapTypeStyle()
                    {
                        featureType = "poi.park", elementType = "geometry", stylers = new object[] {
                            new { lightness = "0" },
                            new { saturation = "45" },
                            new { gamma = "4.24" },
                            new { visibility = "simplified" },
                            new { color= "#00ff90"  }
                        }
                    },
                    new MapTypeStyle()
                    {
                        featureType = "poi.park", elementType = "labels", stylers = new[] {
                            new  { visibility = "off"}
                        }
                    },
                     
                    new MapTypeStyle()
                    {
                        featureType = "road", elementType = "all", stylers = new[] {
                            new { visibility = "on" }
                        }
                    },

                    new MapTypeStyle()
                    {
                        featureType = "road",
                        elementType = "geometry",
                        stylers = new object[] {
                            new { saturation = "-100" },
                            new { hue= "#f5f5f5"  }
                        }
                    },
                     
                    new MapTypeStyle()
                    {
                        featureType = "road",
                        elementType = "labels.text",

                        stylers = new object[] {
                            new { visibility = "simplified"  },
                            new { hue= "#666666"  }
                        }
                    },

                    new MapTypeStyle()
                    {
                        featureType = "road",
                        elementType = "labels.icon",

                        stylers = new[] {
                            new { visibility = "off"}
                        }
                    },

                    new MapTypeStyle()
                    {
                        featureType = "road.highway", elementType = "geometry.stroke", stylers = new[] {
                            new { visibility = "off" }
                        }
                    },
                    new MapTypeStyle()
                    {
                        featureType = "road.arterial", elementType = "geometry.stroke", stylers = new[] {
                            new { visibility = "off" }
                        }
                    },

                    new MapTypeStyle()
                    {
                        featureType = "transit", elementType = "labels.icon", stylers = new[] {
                            new { saturation = "-25"}
                        }
                    },
                    new MapTypeStyle()
                    {
                        featureType = "transit.line", elementType = "all", stylers = new[] {
                            new { visibility = "simplified" }
                        }
                    },


                    new MapTypeStyle()
                    {
                        featureType = "transit.station.airport",
                        elementType = "labels.icon",

                        stylers = new[] {
                            new { visibility = "off"}
                        }
                    },
                                        
                    new MapTypeStyle()
                    {
                        featureType = "water", elementType = "all", stylers = new[] {
                            new { visibility = "on" }                  
                        }
                    },
                    new MapTypeStyle()
                    {
                        featureType = "water", elementType = "geometry.fill", stylers = new object[] {
                            new { lightness = "50" },
                            new { gamma = "0.75" },
                            new { saturation = "100" }
                        }
                    },
                    new MapTypeStyle()
                    {
                        featureType = "water", elementType = "labels", stylers = new [] {
                            new { visibility = "simplified"}
                        }
                    },

                    new MapTypeStyle()
                    {
                        featureType = "water", elementType = "labels.icon", stylers = new[] {
                            new { visibility = "off"}
                        }
                    }
                }
            };
        }

        
        /// <summary>
        /// Pans the map to the delivery point of the clicked row. The map's zoom stays as it is.
        /// </summary>
        async Task RowClickEvent(TableRowClickEventArgs<DortevexMonitoringOrderResponse> tableRowClickEventArgs)
        {
            var one = tableRowClickEventArgs.Item;

            // Rows without a delivery latitude or longitude are ignored, which also keeps the
            // casts below from failing on null.
            if (one?.DeliveryAddr?.lat == null || one.DeliveryAddr.lng == null)
            {
                return;
            }

            LatLngLiteral pos = new LatLngLiteral()
            {
                Lat = (double)one?.DeliveryAddr?.lat,
                Lng = (double)one?.DeliveryAddr?.lng
            };

            // PanTo moves only the centre; the marker for the row is the one AddMarker_Items
            // placed at the same coordinates.
            await map1.InteropObject.PanTo(pos);
        }

        /// <summary>
        /// The reload does not touch the map directly. The table calls ServerReload with its
        /// current page state, and that call redraws the markers.
        /// </summary>
        async Task Refresh()
        {
            await _table.ReloadServerData();
        }

        /// <summary>
        /// Clears old markers first, then starts from a new empty bounds so FitBound covers only
        /// the orders on the current page. Items are added one by one in page order, so later rows
        /// get the higher ZIndex values.
        /// </summary>
        async Task RefreshMarker()
        {
            await ClearMarker();
            bounds = await LatLngBounds.CreateAsync(map1.JsRuntime);

            // Assumes a successful load has already set _pagedData; ServerReload calls this only
            // after assigning it.
            foreach (var order in _pagedData)
            {
                await AddMarker_Items(order);
            }            
        }


        /// <summary>
        /// Stores the switch state and reloads the table, which also rebuilds the markers.
        /// </summary>
        async Task ViewPartnersChanged(bool chk)
        {
            _viewPartners = chk;
            await Refresh();
        }

        /// <summary>
        /// Only stores the flag. The loop in OnInitialized reads it at its next tick, and no reload
        /// is started here.
        /// </summary>
        async Task AutoRefreshChanged(bool chk)
        {
            _autoRefresh = chk;
        }

        /// <summary>
        /// Called by the table with its current page and page size. On failure it shows each
        /// message and returns an empty page, leaving _pagedData and the markers from the previous
        /// load as they were.
        /// </summary>
        async Task<TableData<DortevexMonitoringOrderResponse>> ServerReload(TableState state)
        {
            // The table's page index and page size are passed through as the table gives them, so
            // the manager's paging must match the table's.
            var res =await  _dortevexOrderManager.GetMonitoringAssignWaitOrderAsync(state.Page, state.PageSize);
                        

            if (!res.Succeeded)
            {
                // Each error message becomes its own snackbar, so a response with three messages
                // shows three notices.
                foreach (var message in res.Messages)
                {
                    _snackBar.Add(message, Severity.Error);
                }
                return new TableData<DortevexMonitoringOrderResponse>() { Items = Array.Empty<DortevexMonitoringOrderResponse>() };
            }           

            // Only reached on success. Both fields are written before the markers are rebuilt,
            // because RefreshMarker reads _pagedData.
            _pagedData = res.Data;
            _totalItems = res.Count;

            // With RowsPerPage set to 100, at most 100 markers are on the map at once, one for
            // each row of the page that has delivery coordinates.
            await RefreshMarker();

            return new TableData<DortevexMonitoringOrderResponse>()
            {
                TotalItems = _totalItems,
                Items = _pagedData
            };
        }

        /// <summary>
        /// Pops until the stack is empty and detaches each marker by setting its map to null. The
        /// stack ends up empty, ready for the next set.
        /// </summary>
        async Task ClearMarker()
        {
            while (markers.Any())
            {
                var m = markers.Pop();
                await m.SetMap(null);                
            }
        }

        /// <summary>
        /// Zooms and pans the map so every marker of the current page is visible. It is wired to
        /// the Fit button.
        /// </summary>
        async Task FitBound()
        {
            // With no markers the bounds stay empty, and fitting to them would have nothing to
            // show, so the map is left unchanged.
            if (await bounds.IsEmpty())
            {
                return;
            }

            // The bounds are read back as a plain literal because FitBounds on the map takes a
            // literal, here with default padding.
            LatLngBoundsLiteral Ll = await bounds.ToJson();

            await map1.InteropObject.FitBounds(Ll, new Padding());
        }

        /// <summary>
        /// Creates the numbered marker for one order, attaches a click handler that opens an info
        /// window, records the marker and extends the bounds.
        /// </summary>
        async Task AddMarker_Items(DortevexMonitoringOrderResponse res)
        {

            // Skips the order when either coordinate is missing.
            if (res.DeliveryAddr?.lat == null || res.DeliveryAddr?.lng== null)
            {
                // An order without coordinates gets no marker and does not widen the bounds,
                // although it still appears as a row in the table.
                return;
            }

            // The casts are safe to make only because the null check above has returned for any
            // missing coordinate.
            var pos = new LatLngLiteral()
            {
                Lat = (double)res.DeliveryAddr?.lat,
                Lng = (double)res.DeliveryAddr?.lng
            };



            // Two digit numbers get the smaller font so they fit the 32 pixel icon. For example
            // Index 7 gives "20px" and Index 12 gives "15px".
            var fontSize = res.Index >= 10 ? "15px" : "20px";

            // The icon is scaled to 32 by 32 and anchored at (16, 32), its bottom centre, so the
            // tip of the pin sits on the delivery point. The label shows the order's Index, the
            // same number shown in the first column of the table.
            var marker = await GoogleMapsComponents.Maps.Marker.CreateAsync(map1.JsRuntime
                               , new MarkerOptions()
                               {
                                   Position = pos,    
                                   Map = map1.InteropObject ,
                                   ZIndex = ++ZIndex,
       
                                   Icon =  new Icon()
                                   {
                                       Url = "./img/map-marker-2-64_2.png",
                                       Anchor = new Point() { X = 16, Y = 32 },
                                       ScaledSize = new GoogleMapsComponents.Maps.Size() { Width = 32, Height = 32 },
                                   },

                                   Label = new MarkerLabel()
                                   {
                                       Text = $"{res.Index}",
                                       FontSize =fontSize,
                                       ClassName = "map-marker-dortevex2"
                                   }
                               }
                               ) ;

            // The handler captures pos and res from this call, so each marker opens the details of
            // its own order.
            await marker.AddListener("click", async (GoogleMapsComponents.Maps.MouseEvent e) =>
            {
                // The label is read back from the marker and written to the console along with the
                // click.
                var label = await marker.GetLabel();

                Console.WriteLine($"click on {label}");


                // A new info window is created on every click, placed at the marker's position,
                // with HTML content built from the order.
                var infowindow = await InfoWindow.CreateAsync(map1.JsRuntime, new InfoWindowOptions()
                {
                    Position = pos,
                    Content = GetInfoString(res),
                });

                await infowindow.Open(map1.InteropObject);
                // Asks the component to re-render after the window opens, since the click comes
                // from the map's JS event and not from a Blazor event.
                StateHasChanged();
                // Stops the map click event from being handled any further once the window is
                // open.
                await e.Stop();
            });

            // Pushed only after creation succeeds, so ClearMarker later detaches exactly the
            // markers that were placed.
            markers.Push(marker);
            // The bounds grow with every placed marker, which is what FitBound later fits the map
            // to.
            await bounds.Extend(pos);


        }


        /// <summary>
        /// Builds the info window HTML as three card blocks: the pickup contact and address, the
        /// delivery contact and address, and the minutes since regdt. Every field value goes
        /// through HtmlText before it is inserted.
        /// </summary>
        public string GetInfoString(DortevexMonitoringOrderResponse res)
        {
            // The minutes use the custom format "0", which rounds to a whole number. For example,
            // 12.6 elapsed minutes shows as 13. Missing address parts appear as empty text, so the
            // lot address line shows as "()".
            var content = $@"<div class=""mud-paper mud-elevation-1 mud-card"" style="""">
                <div class=""mud-card-header pt-2 pb-0"">
                    <div class=""mud-card-header-content"">
                        <p class=""mud-typography mud-typography-body1"">
                            <b>출발지</b>
                        </p>
                    </div>
                </div>
                <div class=""mud-card-content pt-1 pb-2"">
                    <p class=""mud-typography mud-typography-body1"">{HtmlText(res.PickAddr?.first_name)}</p>
                    <p class=""mud-typography mud-typography-body1"">{HtmlText(res.PickAddr?.mobile_phone)}</p>
                    <p class=""mud-typography mud-typography-body2"">{HtmlText(res.PickAddr?.address)}</p>
                    <p class=""mud-typography mud-typography-body2"">{HtmlText(res.PickAddr?.address2)}</p>
                    <p class=""mud-typography mud-typography-body2"">({HtmlText(res.PickAddr?.lot_address_3)})</p>
                </div>
            </div>
            <div class=""mud-paper mud-elevation-1 mud-card"" style="""">
                <div class=""mud-card-header pt-2 pb-0"">
                    <div class=""mud-card-header-content"">
                        <p class=""mud-typography mud-typography-body1"">
                            <b>도착지</b>
                        </p>
                    </div>
                </div>
                <div class=""mud-card-content pt-1 pb-2"">
                    <p class=""mud-typography mud-typography-body1"">{HtmlText(res.DeliveryAddr?.first_name)}</p>
                    <p class=""mud-typography mud-typography-body1"">{HtmlText(res.DeliveryAddr?.mobile_phone)}</p>
                    <p class=""mud-typography mud-typography-body2"">{HtmlText(res.DeliveryAddr?.address)}</p>
                    <p class=""mud-typography mud-typography-body2"">{HtmlText(res.DeliveryAddr?.address2)}</p>
                    <p class=""mud-typography mud-typography-body2"">({HtmlText(res.DeliveryAddr?.lot_address_3)})</p>
                </div>
            </div>
            <div class=""mud-paper mud-elevation-1 mud-card"" style="""">
                <div class=""mud-card-header pt-2 pb-0"">
                    <div class=""mud-card-header-content"">
                        <p class=""mud-typography mud-typography-body1"">
                            <b>주문 후 경과 시간</b>
                        </p>
                    </div>
                </div>
                <div class=""mud-card-content pt-1 pb-2"">
                    <p class=""mud-typography mud-typography-body1"">{(DateTime.Now - res.regdt).TotalMinutes:0}분</p>
                </div>
            </div>";

            return content;
        }

        /// <summary>
        /// Values are encoded so that characters such as &lt; or &amp; in a name or address show as
        /// text rather than being read as markup inside the info window. A null value encodes to
        /// null, which interpolates as an empty string.
        /// </summary>
        private static string HtmlText(object value)
        {
            return System.Net.WebUtility.HtmlEncode(value?.ToString());
        }

        /// <summary>
        /// The page is built by hand with RenderTreeBuilder. Blazor uses the sequence numbers to
        /// match elements between renders, so each call keeps its own fixed literal number. The
        /// number must not be computed or reused by another call.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // map-marker-dortevex2 is the class given to the number label on each marker.
            builder.AddMarkupContent(0, @"<style>
    .mud-table-container {
        overflow: auto;
    }

    .map-marker-dortevex {
        /*border: 1px solid red;*/
        height: 30px;
        width: 80px;
        margin-top: -30px;
        position: center;
        color: black;
        /*font-weight: bold;*/
        background: white
    }

    .map-marker-dortevex2 {
        /*border: 1px solid red;*/
        /*width: 10px;*/
        width: 100%;
        margin-top: -8px;
        /*margin-left: -5px;*/
        /*position: center;*/
        text-align: center;
        color: black;
        font-weight: bold;
        /*background: white;*/
        font-size: 16px;
        font-size: 25.5vw;
    }
</style>

");

            builder.OpenComponent<HeroTitle>(1);
            builder.AddAttribute(2, "Title", "모니터링1");
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(6);
            builder.AddAttribute(7, "Size", MudBlazor.Size.Small);
            builder.AddAttribute(8, "Variant", Variant.Filled);
            // Calls the same Refresh as the background loop, so a manual reload also rebuilds the
            // markers through ServerReload.
            builder.AddAttribute(9, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Refresh));
            builder.AddAttribute(10, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17.65 6.35C16.2 4.9 14.21 4 12 4c-4.42 0-7.99 3.58-7.99 8s3.57 8 7.99 8c3.73 0 6.84-2.55 7.73-6h-2.08c-.82 2.33-3.04 4-5.65 4-3.31 0-6-2.69-6-6s2.69-6 6-6c1.66 0 3.14.69 4.22 1.78L13 11h7V4l-2.35 2.35z\"/>");
            builder.AddAttribute(11, "Color", MudBlazor.Color.Secondary);
            builder.AddAttribute(12, "ChildContent", (RenderFragment)(content => content.AddContent(13, "REFRESH")));
            builder.CloseComponent();

            builder.OpenComponent<MudButton>(15);
            builder.AddAttribute(16, "Size", MudBlazor.Size.Small);
            builder.AddAttribute(17, "Variant", Variant.Filled);
            // Fits the map to the bounds collected during the last marker rebuild.
            builder.AddAttribute(18, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, FitBound));
            builder.AddAttribute(19, "StartIcon", "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 4h3c1.1 0 2 .9 2 2v2h-2V6h-3V4zM4 8V6h3V4H4c-1.1 0-2 .9-2 2v2h2zm16 8v2h-3v2h3c1.1 0 2-.9 2-2v-2h-2zM7 18H4v-2H2v2c0 1.1.9 2 2 2h3v-2zM18 8H6v8h12V8z\"/>");
            builder.AddAttribute(20, "Color", MudBlazor.Color.Secondary);
            builder.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(22, "Fit")));
            builder.CloseComponent();

            builder.OpenComponent<MudSwitch<bool>>(24);
            builder.AddAttribute(25, "Class", "ml-5");
            // The value passed is a constant true, not _autoRefresh. The switch reports changes
            // only through ValueChanged below.
            builder.AddAttribute(26, "Value", true);
            // AutoRefreshChanged only records the new value, so toggling the switch never reloads
            // right away.
            builder.AddAttribute(27, "ValueChanged", EventCallback.Factory.Create<bool>(this, AutoRefreshChanged));
            builder.AddAttribute(28, "Color", MudBlazor.Color.Primary);
            builder.AddAttribute(29, "ChildContent", (RenderFragment)(content => content.AddContent(30, "AutoRefresh")));
            builder.CloseComponent();

            builder.OpenComponent<MudSwitch<bool>>(32);
            builder.AddAttribute(33, "Class", "ml-5");
            // No Value is given, so the switch starts off, matching the initial false of
            // _viewPartners.
            builder.AddAttribute(34, "ValueChanged", EventCallback.Factory.Create<bool>(this, ViewPartnersChanged));
            // Toggling this switch stores the value and reloads the table at once through
            // ViewPartnersChanged.
            builder.AddAttribute(35, "Color", MudBlazor.Color.Primary);
            builder.AddAttribute(36, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(37, "파트너 위치 표시")));
            builder.CloseComponent();

            // Two columns: on medium screens the table takes 3 of 12 units and the map 9. On small
            // screens they are 6 and 6, and on extra small each takes the full width and they
            // stack.
            builder.OpenComponent<MudGrid>(38);
            builder.AddAttribute(39, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(40);
                grid.AddAttribute(41, "xs", 12);
                grid.AddAttribute(42, "sm", 6);
                grid.AddAttribute(43, "md", 3);
                grid.AddAttribute(44, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudTable<DortevexMonitoringOrderResponse>>(45);
                    item.AddAttribute(46, "Hover", true);
                    item.AddAttribute(47, "Elevation", 25);
                    // Fixes the page size that reaches ServerReload through TableState, which also
                    // caps the number of markers.
                    item.AddAttribute(48, "RowsPerPage", 100);
                    item.AddAttribute(49, "OnRowClick", EventCallback.Factory.Create<TableRowClickEventArgs<DortevexMonitoringOrderResponse>>(this, RowClickEvent));
                    item.AddAttribute(50, "Dense", true);
                    item.AddAttribute(51, "Breakpoint", Breakpoint.None);
                    item.AddAttribute(52, "Height", "800px");
                    // Adapts ServerReload to the table's two-argument delegate. The table's
                    // cancellation token is not passed on to the load.
                    item.AddAttribute(53, "ServerData", (Func<TableState, CancellationToken, Task<TableData<DortevexMonitoringOrderResponse>>>)((state, token) => ServerReload(state)));
                    // Each row shows the order's Index, the pickup name, an arrow, the delivery
                    // name and the elapsed minutes. The Index is the same number printed on the
                    // order's map marker.
                    item.AddAttribute(54, "RowTemplate", (RenderFragment<DortevexMonitoringOrderResponse>)(context => row =>
                    {
                        row.OpenComponent<MudTh>(55);
                        row.AddAttribute(56, "ChildContent", (RenderFragment)(th =>
                        {
                            th.OpenComponent<MudText>(57);
                            th.AddAttribute(58, "Typo", Typo.input);
                            th.AddAttribute(59, "ChildContent", (RenderFragment)(text => text.AddContent(60, context.Index)));
                            th.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<MudTd>(62);
                        row.AddAttribute(63, "DataLabel", "출발지");
                        row.AddAttribute(64, "ChildContent", (RenderFragment)(td => td.AddContent(65, context.PickAddr?.first_name)));
                        row.CloseComponent();

                        row.OpenComponent<MudTh>(67);
                        row.AddAttribute(68, "ChildContent", (RenderFragment)(th =>
                        {
                            th.OpenComponent<MudText>(69);
                            th.AddAttribute(70, "Typo", Typo.h4);
                            th.AddAttribute(71, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(72, "→")));
                            th.CloseComponent();
                        }));
                        row.CloseComponent();

                        row.OpenComponent<MudTd>(74);
                        row.AddAttribute(75, "DataLabel", "배송지");
                        row.AddAttribute(76, "ChildContent", (RenderFragment)(td => td.AddContent(77, context.DeliveryAddr?.first_name)));
                        row.CloseComponent();

                        row.OpenComponent<MudTd>(79);
                        row.AddAttribute(80, "DataLabel", "접수경과");
                        row.AddAttribute(81, "ChildContent", (RenderFragment)(td =>
                        {
                            // Uses the same rounding as the info window, so a row and its marker's
                            // window show the same number of minutes.
                            td.AddContent(82, $"{(DateTime.Now - context.regdt).TotalMinutes:0}");
                            td.AddMarkupContent(83, "분");
                        }));
                        row.CloseComponent();
                    }));
                    // The child row content is empty, so no extra row is rendered under each
                    // order.
                    item.AddAttribute(84, "ChildRowContent", (RenderFragment<DortevexMonitoringOrderResponse>)(context => childRow => { }));
                    item.AddAttribute(85, "LoadingContent", (RenderFragment)(loading =>
                    {
                        loading.OpenComponent<MudText>(86);
                        loading.AddAttribute(87, "ChildContent", (RenderFragment)(text => text.AddContent(88, "Loading...")));
                        loading.CloseComponent();
                    }));
                    // This capture assigns _table on render. Refresh depends on it, so a reload
                    // can only happen after the table has been rendered.
                    item.AddComponentReferenceCapture(89, value => _table = (MudTable<DortevexMonitoringOrderResponse>)value);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(91);
                grid.AddAttribute(92, "xs", 12);
                grid.AddAttribute(93, "sm", 6);
                grid.AddAttribute(94, "md", 9);
                grid.AddAttribute(95, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenElement(96, "div");
                    item.AddAttribute(97, "class", "justify-center mud-height-full");
                    item.OpenComponent<GoogleMap>(98);
                    item.AddAttribute(99, "Id", "map1");
                    item.AddAttribute(100, "Options", mapOptions);
                    item.AddAttribute(101, "Height", "800px");
                    // This capture assigns map1, which OnAfterRenderAsync and every marker call
                    // depend on.
                    item.AddComponentReferenceCapture(102, value => map1 = (GoogleMap)value);
                    item.CloseComponent();
                    item.CloseElement();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }
    }
}
