/*
 * Home dashboard page, served at both the site root and /home and only to authorized users. It
 * seeds a dashboard model from browser local storage and fills a bar-chart series list. It then
 * opens its own SignalR hub connection, whose pushed messages refresh the model, the stored copy
 * and the series, and then re-render. The remaining fields are fixed chart configurations and
 * sample data for AntDesign line and dual-axis charts. LoadDataAsync only rebuilds the series list
 * with constant values, so the chart shows the same nine bars however often it runs.
 */
using admin_web.Client.Infrastructure.Managers.Identity.Authentication;
using admin_web.Client.Shared.Constants.Storage;
using admin_web.Domain.Entities.UrbanDelivery;
using AntDesign.Charts;
using MudBlazor;
using System;

#nullable enable
namespace admin_web.Client.Pages.Content
{
    using System;
    using System.Collections.Generic;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Blazored.LocalStorage;
    using admin_web.Application.Extensions;
    using admin_web.Client.Infrastructure.Managers.Urbandelivery.Maps;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Authorization;
    using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
    using Microsoft.AspNetCore.SignalR.Client;
    using Microsoft.JSInterop;
    using admin_web.Client.Infrastructure.Managers.Urbandelivery.Printing;
    using MudBlazor;

    using admin_web.Client.Infrastructure.Managers.UrbanDelivery.Policies;
    using admin_web.Client.Infrastructure.Managers.Urbandelivery.Settlement;
    using Color = MudBlazor.Color;
    using System.Dynamic;
    using admin_web.Client.Infrastructure.Managers.Urbandelivery.Orders;
    using admin_web.Client.Infrastructure.Managers.Urbandelivery.Partners;
    using AntDesign;
    using admin_web.Client.Infrastructure.Managers.Urbandelivery.Users;
    using MudBlazor.Charts;
    using admin_web.Client.Infrastructure.Managers.Identity.Users;
    using admin_web.Client.Infrastructure.Managers.Interceptors;

    using Microsoft.AspNetCore.Authorization;
    using Microsoft.Extensions.Configuration;
    using admin_web.Client.Infrastructure.Authentication;
    using admin_web.Client.Infrastructure.Managers.Identity.Account;
    using admin_web.Client.Infrastructure.Managers.Preferences;
    using admin_web.Client.Shared.Constants.Storage;

    [Authorize]
    [Route("/home")]
    [Route("/")]
    public partial class Home
    {
        /// <summary>
        /// Received from an ancestor as a cascading value, but OnInitializedAsync overwrites it
        /// with a connection built by this page, so the handlers below are attached to the page's
        /// own connection.
        /// </summary>
        [CascadingParameter] private HubConnection HubConnection { get; set; }
        [Inject] private IKakaoMapManager _kakaoMapManager { get; set; }

        [Inject] private IDortevexPrintingManager _dortevexPrintingManager { get; set; }

        [Inject] private IDortevexPolicyManager _dortevexPolicyManager { get; set; }

        [Inject] private IDortevexSettlementManager _dortevexSettlementManager { get; set; }

        [Inject] private IDortevexOrderManager _dortevexOrderManager { get; set; }

        [Inject] private IDortevexPartnerManager _dortevexPartnerManager { get; set; }

        [Inject] private IDortevexUserManager _dortevexUserManager { get; set; }

        [Inject] private IJSRuntime _jsRuntime { get; set; }

        [Inject] private ILocalStorageService _localStorage { get; set; }
        [Inject] private IUserManager _userManager { get; set; }
        [Inject] private ClientPreferenceManager _clientPreferenceManager { get; set; }
        [Inject] private IHttpInterceptorManager _interceptor { get; set; }

        [Inject] private HttpClient _httpClient { get; set; }
        [Inject] private IDialogService _dialogService { get; set; }
        [Inject] private ISnackbar _snackBar { get; set; }
        [Inject] private IAuthorizationService _authorizationService { get; set; }
        [Inject] private BlazorHeroStateProvider _stateProvider { get; set; }
        [Inject] private NavigationManager _navigationManager { get; set; }
        [Inject] private IAccountManager _accountManager { get; set; }
        [Inject] private IAuthenticationManager _authenticationManager { get; set; }
        /// <summary>
        /// Public so markup can bind to it; it is replaced whole, either by the stored copy at
        /// startup or by each pushed "SendDortevexDashboard" payload, never updated field by field.
        /// </summary>
        public DortevexDashboardModel DortevexStatus { get; set; }


        private readonly string[] _dataEnterBarChartXAxisLabels = { "" };

        /// <summary>
        /// Holds the same nine names and values that LoadDataAsync re-adds, so the chart looks the
        /// same before and after each rebuild. The reference is readonly, so rebuilding must change
        /// this list in place rather than assign a new one.
        /// </summary>
        private readonly List<ChartSeries> _dataEnterBarChartSeries = new List<ChartSeries>
        {
            new ChartSeries { Name = "주문건수(전체)", Data = new double[] { 0, 0 } },
            new ChartSeries { Name = "주문건수(일별)", Data = new double[] { 1, 1 } },
            new ChartSeries { Name = "간편접수 분류대기", Data = new double[] {2, 2 } },
            new ChartSeries { Name = "라이더 승인대기", Data = new double[] {5, 5 } },

            new ChartSeries { Name = "작업(생성)", Data = new double[] { 2, 2 } },
            new ChartSeries { Name = "작업(라이더할당중)", Data = new double[] { 3, 2 } },
            new ChartSeries { Name = "작업(픽업중)", Data = new double[] { 4, 4 } },
            new ChartSeries { Name = "작업(배송중)", Data = new double[] { 5, 5 } },
            new ChartSeries { Name = "작업(완료)", Data = new double[] { 6, 6 } },
        };

        /// <summary>
        /// Becomes true once, after the first series rebuild and before the hub connection is
        /// built, and is not reset anywhere in this file.
        /// </summary>
        private bool _loaded;

        private readonly object uvData = new[]
        {
            new { time = "2019-03", value = 350, count = 800 },
            new { time = "2019-04", value = 900, count = 600 },
            new { time = "2019-05", value = 300, count = 400 },
            new { time = "2019-06", value = 450, count = 380 },
            new { time = "2019-07", value = 470, count = 220 },
        };

        private readonly object transformData = new[]
        {
            new { time = "2019-03", temperature = 3 },
            new { time = "2019-04", temperature = 10 },
            new { time = "2019-05", temperature = 12 },
            new { time = "2019-06", temperature = 19 },
            new { time = "2019-07", temperature = 22 },
        };

        /// <summary>
        /// XField and the two geometries' field names match the time/value/count properties of
        /// uvData's entries, but Data here is two empty objects, so no point carries those fields.
        /// </summary>
        readonly DualAxesConfig
       config1 =
           new DualAxesConfig
           {
               Padding = "auto",
               Data = new[] { new object(), new object() },
               XField = "time",

               YAxis = new Dictionary<string, YAxis> {
                        {
                            "value", new YAxis {
                                TickCount = 5,
                            }
                        }
                    },
               Geometries = new Geometry[] {
                       new Geometry{
                            // Bars plot "value" per time; the second geometry draws "count" as a
                            // line over the same time axis, which gives the two-axis layout.
                            Type = GeometryType.Column,
                            XField = "time",
                            YField = "value",
                       },
                       new Geometry{
                            Type = GeometryType.Line,
                            XField = "time",
                            YField = "count",
                       },
                   }
           };

        private IChartComponent chart1;
        private object otherConfig1 = new
        {
            padding = "auto",
            forceFit = true,
            yAxis = new[] {
                    new {
                        // Fixed ranges: "value" spans 0 to 4000 and "temperature" 0 to 40, so a
                        // sample value of 900 fills under a quarter of its axis.
                        name = "value",
                        min = 0,
                        max = 4000,
                    },
                    new {
                        name = "temperature",
                        min = 0,
                        max = 40,
                    }
            },
            geometryOptions = new object[] {
                    new {
                        geometry = "column",
                        columnSize = 30,
                    },
                    new{
                        geometry = "line",
                        smooth = true,
                        lineStyle = new {
                            stroke = "#2fc25b",
                            lineSize = 2,
                        },
                        point = new
                        {
                            visible = true,
                            shape = "circle",
                            size = 4,
                            style = new
                            {
                                stroke = "#fff",
                                lineWidth = 1,
                            },
                        },
                    }
            }
        };

        /// <summary>
        /// Each Periodo is unique (2014 through 2020), so with SeriesField set to Periodo the line
        /// chart gets seven series of one point each; Valor runs from -0.169 to 0.90, so the y axis
        /// spans zero.
        /// </summary>
        private object[] data = new object[]
        {
            new {Valor= 0.35,  Periodo= "2014", Data= "2014-03-10T09:54:15.000000-03:00"}.ToExpandoObject(),
            new {Valor= 0.90,  Periodo= "2015", Data= "2014-03-10T10:04:15.000000-03:00"}.ToExpandoObject(),
            new {Valor= 0.45,  Periodo= "2016", Data= "2014-03-10T09:54:45.000000-03:00"}.ToExpandoObject(),
            new {Valor= -0.169, Periodo= "2017", Data= "2014-03-10T09:59:45.000000-03:00"}.ToExpandoObject(),
            new {Valor= -0.132, Periodo= "2018", Data= "2014-03-10T10:02:45.000000-03:00"}.ToExpandoObject(),
            new {Valor= 0.139,  Periodo= "2019", Data= "2014-03-10T10:04:45.000000-03:00"}.ToExpandoObject(),
            new {Valor= 0.06,   Periodo= "2020", Data= "2014-03-10T10:04:45.000000-03:00"}.ToExpandoObject(),
        };

        /// <summary>
        /// Points are placed by the Data timestamp strings and coloured by Periodo; Format is a
        /// date-pattern string for rendering those timestamps down to milliseconds.
        /// </summary>
        LineConfig config = new LineConfig
        {
            XField = "Data",
            YField = "Valor",
            SeriesField = "Periodo",
            YAxis = new Dictionary<string, YAxis> {
                { "value", new YAxis {
                    Label = new YAxisLabel {
                        AutoRotate = false,
                    } } } },
            Format = "YYYY-MM-DD HH:mm:ss:SSS",
        };

        protected override async Task OnInitializedAsync()
        {
            // The tiles read their counts from this model, so it is seeded from browser storage
            // before the first full render; a browser that has stored none starts from empty counts.
            // Pushed "SendDortevexDashboard" messages replace it later.
            DortevexStatus = await _localStorage.GetItemAsync<DortevexDashboardModel>(StorageConstants.Local.DashboardItem) ?? new DortevexDashboardModel();

            // Runs to completion synchronously because LoadDataAsync contains no await, so the
            // series are filled before _loaded is set.
            await LoadDataAsync();
            _loaded = true;

            // The hub URL is made absolute from the app's NavigationManager, so it points at
            // /signalRHub on the host the page was loaded from.
            HubConnection = new HubConnectionBuilder()
                .WithUrl(_navigationManager.ToAbsoluteUri("/signalRHub"))
                .Build();

            // SignalR callbacks run outside Blazor's own event handling, so StateHasChanged is
            // needed for the rebuilt series to reach the screen.
            HubConnection.On("UpdateDashboard", async () =>
            {
                await LoadDataAsync();
                StateHasChanged();
            });

            // The payload becomes the page model immediately; it is written to local storage so
            // the next visit starts from these counts instead of empty ones.
            HubConnection.On<DortevexDashboardModel>("SendDortevexDashboard", async (data) =>
            {
                DortevexStatus = data;
                // Awaited before the rebuild and re-render, so a failed storage write stops this
                // handler before StateHasChanged and the new counts are not drawn.
                await _localStorage.SetItemAsync(StorageConstants.Local.DashboardItem, data);
                await LoadDataAsync();
                StateHasChanged();
            });

            // Handlers are registered before the connection starts, so no message that arrives
            // after the start can miss its handler.
            await HubConnection.StartAsync();
        }

        /// <summary>
        /// Rebuilds the bar-chart series from constants each time, so repeated calls from either
        /// hub handler always leave exactly nine series with the same values.
        /// </summary>
        private async Task LoadDataAsync()
        {
            // Empties the list in place; without this each hub message would append another nine
            // series to the chart.
            _dataEnterBarChartSeries.RemoveAll(m => true);

            _dataEnterBarChartSeries.Add(new ChartSeries() { Name = "주문건수(전체)", Data = new double[] { 0, 0 } });
            _dataEnterBarChartSeries.Add(new ChartSeries() { Name = "주문건수(일별)", Data = new double[] { 1, 1 } });
            _dataEnterBarChartSeries.Add(new ChartSeries() { Name = "간편접수 분류대기", Data = new double[] { 2, 2 } });
            _dataEnterBarChartSeries.Add(new ChartSeries() { Name = "라이더 승인대기", Data = new double[] { 5, 5 } });
            _dataEnterBarChartSeries.Add(new ChartSeries() { Name = "작업(생성)", Data = new double[] { 2, 2 } });
            _dataEnterBarChartSeries.Add(new ChartSeries() { Name = "작업(라이더할당중)", Data = new double[] { 3, 2 } });
            _dataEnterBarChartSeries.Add(new ChartSeries() { Name = "작업(픽업중)", Data = new double[] { 4, 4 } });
            _dataEnterBarChartSeries.Add(new ChartSeries() { Name = "작업(배송중)", Data = new double[] { 5, 5 } });
            _dataEnterBarChartSeries.Add(new ChartSeries() { Name = "작업(완료)", Data = new double[] { 6, 6 } });
        }
    }
}
