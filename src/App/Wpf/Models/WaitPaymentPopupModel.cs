/*
 * Runs one pending online payment for an order from creation to close. The constructor starts an
 * elapsed-time counter, converts the order's items into line items and asks the payment REST
 * client to create a sale. On success it starts a payment-lifetime timer, opens a socket that
 * reports the outcome, and shows a QR-code view on a secondary screen. Socket results, socket
 * errors, timer expiry, manual confirmation and status checks can arrive on different threads, and
 * BeginClosing lets only the first of the paths that call it invoke a callback. Every outcome ends
 * in OnClose, which disposes everything and closes both view controllers after delays.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Threading;
using FpsRestClients.Models;
using FpsSocketClients.Models;
using FpsSocketClients.Payment;
using Plugin.App.Enums;
using Plugin.App.Models;
using Plugin.App.Wpf.Views;
using Awesome.Iiko.ViewSession.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.UI;
using Plugin.App.Wpf.ViewModels;


namespace Plugin.App.Wpf.Models
{
    /// <summary>
    /// Inherits ViewModel, OnPropertyChanged and Dispose(bool) from BaseModel, and raises change
    /// notifications for the three bindable properties below.
    /// </summary>
    public class WaitPaymentPopupModel : BaseModel
    {
        #region Fields

        /// <summary>
        /// Amount sent to the create request and passed to whichever completion callback runs. It
        /// is fixed at construction, and a value of zero or below is only logged.
        /// </summary>
        private readonly decimal _price;
        /// <summary>
        /// Token of the created sale. It is sent over the socket, used for status checks and
        /// returns, passed to the callbacks, and set to null on dispose.
        /// </summary>
        private string _saleToken;
        private string _paymentQrCodeLink;
        private FpsPaymentSocketClient _socket;
        /// <summary>
        /// One-shot System.Timers.Timer whose Elapsed runs on a thread-pool thread, not the UI
        /// thread, and leads to OnPaymentCancel.
        /// </summary>
        private Timer _timerPaymentCancel;
        /// <summary>
        /// DispatcherTimer ticking on the constructing thread's dispatcher. It only drives the
        /// elapsed-time display.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Guards the check-and-set of IsClosing in BeginClosing.
        /// </summary>
        private readonly object _closingLock = new object();
        /// <summary>
        /// Counter shown in each disconnect message. The prefix increment makes the first
        /// disconnect read attempt 1, and a successful connect resets it.
        /// </summary>
        private int _reconnectAttemptsNumber;

        /// <summary>
        /// Callbacks supplied by the caller. Each outcome calls at most one of them, then they are
        /// cleared on dispose.
        /// </summary>
        private Action _onCancel;
        private Action<decimal, string> _onOnline;
        private Action<decimal, string> _onOffline;

        #endregion

        #region Properties

        /// <summary>
        /// Hides the base property with a typed view; it returns null if the base holds a different
        /// view model type.
        /// </summary>
        public new WaitPaymentPopupViewModel ViewModel
        {
            get => base.ViewModel as WaitPaymentPopupViewModel;
            set => base.ViewModel = value;
        }

        /// <summary>
        /// Looked up on every access from the second view controller, so it is null whenever the
        /// current view is not the guest payment view; callers use ?. for that reason.
        /// </summary>
        private GuestPaymentPopupView GuestPaymentView => PluginContext.ViewControllerSecond.CurrentView as GuestPaymentPopupView;

        private WaitPaymentPopupView WaitPaymentPopupView => PluginContext.ViewController.CurrentView as WaitPaymentPopupView;

        public IOrder Order { get; set; }

        public IPaymentItem PaymentItem { get; set; }

        public IPointOfSale PointOfSale { get; set; }

        public IOperationService Operation { get; set; }

        public IViewManager ViewManager { get; private set; }

        /// <summary>
        /// Set to true either by BeginClosing or directly by OnClose, and never reset, so once set
        /// every later BeginClosing call returns false.
        /// </summary>
        public bool IsClosing { get; private set; }

        public bool IsPaid { get; private set; }

        private Visibility _manualPaymentButtonVisibility;
        public Visibility ManualPaymentButtonVisibility
        {
            get => _manualPaymentButtonVisibility;
            set
            {
                _manualPaymentButtonVisibility = value;
                OnPropertyChanged(nameof(ManualPaymentButtonVisibility));
            }
        }

        private Visibility _checkPaymentPreloaderVisibility;
        public Visibility CheckPaymentPreloaderVisibility
        {
            get => _checkPaymentPreloaderVisibility;
            set
            {
                _checkPaymentPreloaderVisibility = value;
                OnPropertyChanged(nameof(CheckPaymentPreloaderVisibility));
            }
        }

        private TimeSpan _timerTimeSpan;
        public TimeSpan TimerTimeSpan
        {
            get => _timerTimeSpan;
            set
            {
                _timerTimeSpan = value;
                OnPropertyChanged(nameof(TimerTimeSpan));
            }
        }

        #endregion
        
        #region Constructor

        /// <summary>
        /// Callbacks are stored before CreatePayment runs because its failure branches already
        /// invoke _onCancel. The counter starts first so the display counts from construction.
        /// </summary>
        public WaitPaymentPopupModel(IOrder order, decimal paymentSum, IPointOfSale pointOfSale, IOperationService operation, IViewManager viewManager, Action onCancel, Action<decimal, string> onOnline, Action<decimal, string> onOffline)
        {
            _onCancel = onCancel;
            _onOnline = onOnline;
            _onOffline = onOffline;
            
            CreateTimer();

            Order = order;
            PointOfSale = pointOfSale;
            Operation = operation;
            ViewManager = viewManager;

            CheckPaymentPreloaderVisibility = Visibility.Collapsed;
            // The manual confirmation button appears only when the configuration enables manual
            // payment.
            ManualPaymentButtonVisibility = PluginContext.FpsConfig.ManualPayment ? Visibility.Visible : Visibility.Collapsed;
            
            _price = paymentSum;
            
            // A non-positive amount is only logged; the payment request is still sent with it.
            if (_price <= 0m)
            {
                PluginContext.Logger.Warning("Pending payment started with zero price or no added payment");
            }
            
            // Any exception escaping CreatePayment is logged, then the cancel callback runs and
            // the popup closes, the same as a refused sale.
            try
            {
                CreatePayment();
            }
            catch (Exception exception)
            {
                PluginContext.Logger.Error(exception, exception.Message);
                
                _onCancel?.Invoke();
                OnClose();
            }
        }

        #endregion

        #region Method
        
        /// <summary>
        /// Adds one second per tick, so after 90 ticks the display reads 00:01:30.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            TimerTimeSpan = TimerTimeSpan.Add(TimeSpan.FromSeconds(1));
        }
        
        /// <summary>
        /// Writes the backing field directly, so starting the counter raises no change
        /// notification.
        /// </summary>
        private void CreateTimer()
        {
            _timer = new DispatcherTimer {Interval = TimeSpan.FromSeconds(1)};
            _timer.Tick += TimerTick;
            _timerTimeSpan = TimeSpan.Zero;
            _timer.Start();
        }

        // Оплата, отмена по таймеру и ручное подтверждение приходят из разных потоков: завершает заказ только первое
        private bool BeginClosing()
        {
            lock (_closingLock)
            {
                if (IsClosing)
                {
                    return false;
                }

                IsClosing = true;
                return true;
            }
        }

        /// <summary>
        /// Builds line items from the order, requests a sale, and on success wires up the socket,
        /// lifetime timer and guest view; on failure it cancels and closes at once.
        /// </summary>
        private void CreatePayment()
        {
            var orderItems = new List<OrderItem>();
            try
            {
                // Service items count as one unit, product items keep their amount, and compound
                // items get a summed price. Anything else gets an empty title and is dropped by
                // the Where filter, as is any mapped item whose name resolved to empty.
                orderItems = Order.Items
                    .Select(item =>
                    {
                        if (item is IOrderServiceItem serviceItem)
                        {
                            return new OrderItem
                            {
                                Amount = 1,
                                Price = serviceItem.Price,
                                Title = serviceItem.Service?.Name ?? string.Empty
                            };
                        }

                        if (item is IOrderProductItem productItem)
                        {
                            return new OrderItem
                            {
                                Amount = productItem.Amount,
                                Price = productItem.Price,
                                Title = productItem.Product?.Name ?? string.Empty
                            };
                        }

                        // The price is the sum of both components, the common modifiers' result
                        // sums and the product prices of all available modifiers. Null collections
                        // add 0 and null product prices are skipped by Sum. For example, primary
                        // 300, secondary 200 and one common modifier of 50 give 550.
                        if (item is IOrderCompoundItem compoundItem)
                        {
                            var priceCompoundItem = compoundItem.PrimaryComponent?.Price ?? 0;
                            priceCompoundItem += compoundItem.SecondaryComponent?.Price ?? 0;
                            priceCompoundItem += compoundItem.CommonModifiers?.Sum(modifier => modifier.ResultSum) ?? 0;
                            priceCompoundItem += compoundItem.AvailableCommonGroupModifiers?.Sum(modifier => modifier.Items.Sum(childModifier => childModifier.Product?.Price)) ?? 0;
                            priceCompoundItem += compoundItem.AvailableCommonSimpleModifiers?.Sum(modifier => modifier.Product.Price) ?? 0;
                            priceCompoundItem += compoundItem.AvailableComponentGroupModifiers?.Sum(modifier => modifier.Items.Sum(childModifier => childModifier.Product?.Price)) ?? 0;
                            priceCompoundItem += compoundItem.AvailableComponentSimpleModifiers?.Sum(modifier => modifier.Product.Price) ?? 0;
                            
                            return new OrderItem
                            {
                                Amount = compoundItem.Amount,
                                Price = priceCompoundItem,
                                Title = compoundItem.PrimaryComponent?.Product?.Name ?? string.Empty
                            };
                        }

                        return new OrderItem
                        {
                            Title = string.Empty
                        };
                    })
                    .Where(item => item.Title != string.Empty)
                    .ToList();
            }
            catch (Exception e)
            {
                // A mapping failure sends an empty item list instead of aborting the sale; the
                // total is still _price.
                orderItems = new List<OrderItem>();
                PluginContext.Logger.Error(e, e.Message);
            }
            
            var fpsResponse = PluginContext.PaymentRestClient.Create(_price, orderItems);

            // Three outcomes follow. An Ok code sets up the sale. A null response or a non-Ok
            // error code shows the error, if there is one, and cancels. An error code of Ok with a
            // non-Ok result code gets a generic no-access message.
            if (fpsResponse is not null && fpsResponse.Code == FpsResponseCode.Ok)
            {
                // The lifetime timer starts before the socket exists, so it also covers connection
                // time.
                StartTimerPaymentCancel();

                _saleToken = fpsResponse.SaleToken;
                _paymentQrCodeLink = fpsResponse.QrKey;
                
                _socket = new FpsPaymentSocketClient(PluginContext.Logger, fpsResponse.DataSocket.SocketServer, fpsResponse.DataSocket.AccessToken)
                {
                    PaymentEvent = arg =>
                    {
                        // A false result takes the cancel path. The statistics log is wrapped so
                        // that a logging failure cannot stop cancellation or completion.
                        if (!arg.Result)
                        {
                            try
                            {
                                PluginContext.Logger.Information("Cancel {HostTerminalId} {HostTerminalName} {SaleToken} {Tag}",
                                    PluginContext.Operations.GetHostTerminal().Id,
                                    PluginContext.Operations.GetHostTerminal().Name,
                                    arg.SaleToken,
                                    "Cancel");
                            }
                            catch (Exception e)
                            {
                                PluginContext.Logger.Error(e, "Не удалось отправить статистический лог из-за ошибки: {ErrorMessage}", e.Message);
                            }
                            
                            OnPaymentCancel();
                            return;
                        }

                        try
                        {
                            PluginContext.Logger.Information("Pay {HostTerminalId} {HostTerminalName} {SaleToken} {TotalCost} {Tag}",
                                PluginContext.Operations.GetHostTerminal().Id,
                                PluginContext.Operations.GetHostTerminal().Name,
                                arg.SaleToken,
                                arg.DataPay.TotalCost,
                                "Pay");
                        }
                        catch (Exception e)
                        {
                            PluginContext.Logger.Error(e, "Не удалось отправить статистический лог из-за ошибки: {ErrorMessage}", e.Message);
                        }

                        OnPaymentCompleted();
                    }
                };
                // A socket error ends the sale through BeginClosing and calls the cancel callback
                // directly; unlike OnPaymentCancel, it sends no cancel or return request.
                _socket.ErrorEvent = () =>
                {
                    if (!BeginClosing())
                    {
                        return;
                    }

                    Operation.AddErrorMessage("Потеряна связь с NewPay! Невозможно подтвердить платеж автоматически.",
                        Consts.PluginName, timeout: TimeSpan.FromSeconds(10));
                    
                    _onCancel?.Invoke();
                    OnClose();
                };
                // A disconnect does not close anything; it only warns the operator and switches
                // the guest view to its no-connection state on that view's own dispatcher.
                _socket.DisconnectedEvent = () =>
                {
                    Operation.AddErrorMessage($"Потеряна связь с NewPay! Невозможно подтвердить платеж автоматически. Попытка повторного подключения №{++_reconnectAttemptsNumber}.", 
                        Consts.PluginName, timeout: TimeSpan.FromSeconds(10));

                    GuestPaymentView?.Dispatcher.Invoke(new Action(() => { GuestPaymentView?.DataContext.Model.ShowNoInternet(); }));
                };
                // After reconnecting, the sale token is sent again, as on the first connect.
                _socket.ReconnectedEvent = () =>
                {
                    Operation.AddNotificationMessage("Cвязь с NewPay востановлена",
                        Consts.PluginName, timeout: TimeSpan.FromSeconds(5));

                    GuestPaymentView?.Dispatcher.Invoke(new Action(() => { GuestPaymentView?.DataContext.Model.ShowYesInternet(); }));

                    _socket.SendPayment(_saleToken);
                };
                _socket.ConnectedEvent = () =>
                {
                    _socket.SendPayment(_saleToken);
                    
                    // Нужно сбросить количество попыток
                    _reconnectAttemptsNumber = 0;
                };
                // All handlers are assigned before connecting, so events raised while connecting
                // find their handlers.
                _socket.Connect();
                
                ShowGuestPaymentView();
            }
            else if (fpsResponse is null || fpsResponse.CodeError != FpsResponseCodeError.Ok)
            {
                // With a null response, no message is shown to the operator; the popup only
                // cancels and closes.
                if (fpsResponse is not null)
                {
                    PluginContext.Logger.Warning("Ошибка NewPay: [{RespCodeError}] {RespError}", (int)fpsResponse.CodeError, fpsResponse.Error);
                    Operation.AddErrorMessage($"Ошибка NewPay: [{(int)fpsResponse.CodeError}] {fpsResponse.Error}", Consts.PluginName);
                }
            
                _onCancel?.Invoke();
                OnClose();
            }
            else
            {
                PluginContext.Logger.Warning("Нет доступа к сервису NewPay");
                
                Operation.AddErrorMessage("Не удалось получить доступ к NewPay. Попробуйте повторить оплату или предложите другой способ", Consts.PluginName, timeout: TimeSpan.FromSeconds(15));

                _onCancel?.Invoke();
                OnClose();
            }
        }

        /// <summary>
        /// Reached from the socket's thread or from OnCheckPayment. Dispatcher.Invoke moves the
        /// guest view update onto that view's UI thread.
        /// </summary>
        public void OnPaymentCompleted()
        {
            if (!BeginClosing())
            {
                return;
            }

            GuestPaymentView?.Dispatcher.Invoke(new Action(() =>  { GuestPaymentView?.DataContext.Model.ShowGratitude(); }));

            PluginContext.Logger.Information("Платеж успешно проведен для заказа №{OrderNumber}", Order.Number);
            Operation.AddNotificationMessage("Оплата через NewPay завершена успешно", Consts.PluginName, timeout: TimeSpan.FromSeconds(15));
            
            // The callback runs before OnClose because Dispose sets the callbacks and _saleToken
            // to null.
            _onOnline?.Invoke(_price, _saleToken);
            OnClose();
        }

        /// <summary>
        /// Minimizes the popup so the yes/no prompt is visible. BeginClosing is evaluated only
        /// after a Yes, so declining leaves the closing state untouched, and the window is
        /// maximized again either way.
        /// </summary>
        public void OnOfflinePaymentCompleted()
        {
            WaitPaymentPopupView.WindowState = WindowState.Minimized;
            if (ViewManager.ShowYesNoPopup("", "Вы уверены\nчто хотите подтвердить оплату в ручном режиме?") && BeginClosing())
            {
                GuestPaymentView?.Dispatcher.Invoke(new Action(() => { GuestPaymentView?.DataContext.Model.ShowGratitude(); }));

                PluginContext.Logger.Warning($"Платеж успешно проведен в офлайн режиме для заказа №{Order.Number}");
                Operation.AddNotificationMessage("Оплата через NewPay завершена в офлайн режиме", Consts.PluginName, timeout: TimeSpan.FromSeconds(15));
            
                _onOffline?.Invoke(_price, _saleToken);
                OnClose();
            }
            WaitPaymentPopupView.WindowState = WindowState.Maximized;
        }

        /// <summary>
        /// Reached from a false socket result or from lifetime-timer expiry. It shows the cancel
        /// state, sends a cancel request and then a return for the sale token, and queues a return
        /// request only when that return reports Ok.
        /// </summary>
        public void OnPaymentCancel()
        {
            if (!BeginClosing())
            {
                return;
            }

            GuestPaymentView?.Dispatcher.Invoke(new Action(() => { GuestPaymentView?.DataContext.Model.ShowCancel(); }));
            
            PluginContext.Logger.Warning("Платеж отменен для заказа №{OrderNumber}", Order?.Number);
            Operation?.AddNotificationMessage("Оплата через NewPay была отменена", Consts.PluginName, timeout: TimeSpan.FromSeconds(15));
            
            PluginContext.PaymentRestClient.Cancel();

            var fpsResponse = PluginContext.PaymentRestClient.Return(_saleToken);
            if (fpsResponse.CodeError == FpsResponseCodeError.Ok)
            {
                PluginContext.NewPayRequestCacheQueue.Enqueue(new NewPayRequest
                {
                    Type = NewPayRequestType.Return,
                    SaleToken = _saleToken
                });
            }
            
            _onCancel?.Invoke();
            OnClose();
        }

        /// <summary>
        /// Sets IsClosing directly, so any later BeginClosing call fails even when the close came
        /// from a path that skipped it. Dispose errors are logged and do not stop the views from
        /// closing.
        /// </summary>
        public void OnClose()
        {
            IsClosing = true;

            try
            {
                Dispose();
            }
            catch (Exception e)
            {
                PluginContext.Logger.Error(e, e.Message);
            }
            finally
            {
                // Both closes run on pool tasks and are not awaited. The guest view stays open
                // about six seconds, keeping its gratitude or cancel state visible, while the
                // popup closes after one.
                new Task(() =>
                {
                    Task.Delay(TimeSpan.FromSeconds(6)).Wait();
                    PluginContext.ViewControllerSecond.Close();
                }).Start();
                new Task(() =>
                {
                    Task.Delay(TimeSpan.FromSeconds(1)).Wait();
                    PluginContext.ViewController.Close();
                }).Start();
            }
        }

        /// <summary>
        /// Event-style async void, so all failures are caught and logged here. The REST call runs
        /// on the pool to keep the UI responsive while the preloader shows, and finally always
        /// hides it again.
        /// </summary>
        public async void OnCheckPayment()
        {
            try
            {
                PluginContext.Logger.Warning("Вызвана проверка статуса оплаты");
                
                CheckPaymentPreloaderVisibility = Visibility.Visible;

                var checkPaymentResponse = await Task.Run(() => PluginContext.PaymentRestClient.CheckPayment(_saleToken));

                // An error code means the status is unknown. A true result completes the payment
                // through the usual guarded path, and any other result only notifies that no
                // payment has been made yet.
                if (checkPaymentResponse.Code == FpsResponseCode.Error)
                {
                    PluginContext.Operations.AddErrorMessage("Не удалось получить статус оплаты по заказу. Пожалуйста, нажмите на кнопку “Отмена и возврат средств“ и предложите гостю другой способ оплаты.", Consts.PluginName, timeout: TimeSpan.FromSeconds(10));
                    
                    PluginContext.Logger.Error("Не удалось получить статус оплаты по заказу {@CheckPaymentResponse}", checkPaymentResponse);
                }
                else if (checkPaymentResponse.Result == true)
                {
                    OnPaymentCompleted();
                }
                else
                {
                    PluginContext.Operations.AddNotificationMessage("Оплата еще не произведена.", Consts.PluginName, timeout: TimeSpan.FromSeconds(10));
                }
            }
            catch (Exception e)
            {
                PluginContext.Logger.Error(e, e.Message);
            }
            finally
            {
                CheckPaymentPreloaderVisibility = Visibility.Collapsed;
            }
        }
        
        /// <summary>
        /// Needs a non-primary screen. Without one, the thrown InvalidOperationException is caught
        /// below as a warning and the payment goes on without a QR view.
        /// </summary>
        private void ShowGuestPaymentView()
        {
            try
            {
                var screen = ScreenHelper.GetScreen(item => !item.Primary);
                if (screen != null)
                {
                    // The guest view is shown from a pool task with company name, order number,
                    // open time, amount and QR link.
                    new Task(() =>
                    {
                        PluginContext.ViewControllerSecond.ShowView(() => 
                            GuestPaymentPopupView.Generator(
                                Operation.GetHostRestaurant().CompanyName,
                                Order.Number,
                                Order.OpenTime,
                                _price,
                                _paymentQrCodeLink));
                    }).Start();
                }
                else
                {
                    throw new InvalidOperationException();
                }
            }
            catch (InvalidOperationException)
            {
                PluginContext.Logger.Warning("There is no guest screen, a second monitor is required to display the QR-code");
            }
            catch (Exception e)
            {
                PluginContext.Logger.Error(e, e.Message);
            }
        }

        /// <summary>
        /// The lifetime comes from configuration in seconds, so 180 becomes a 180000 ms interval.
        /// AutoReset false makes the timer fire once, and its OnPaymentCancel call is ignored if
        /// another outcome already began closing.
        /// </summary>
        private void StartTimerPaymentCancel()
        {
            var payLifetime = PluginContext.FpsConfig.PayLifetimeInSecond;
            
            _timerPaymentCancel = new Timer(TimeSpan.FromSeconds(payLifetime).TotalMilliseconds);
            _timerPaymentCancel.Elapsed += (sender, arg) => OnPaymentCancel();
            _timerPaymentCancel.AutoReset = false;
            _timerPaymentCancel.Start();
        }
        #endregion

        #region Dispose

        /// <summary>
        /// Clears references and callbacks, stops both timers and disposes the socket.
        /// ObjectDisposedException and AggregateException are logged here; any other exception
        /// skips base.Dispose and reaches OnClose's catch.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    _saleToken = null;
                    _paymentQrCodeLink = null;
                    Order = null;
                    PaymentItem = null;
                    PointOfSale = null;
                    Operation = null;
                    ViewManager = null;

                    _onCancel = null;
                    _onOnline = null;
                    _onOffline = null;

                    // The display timer is only stopped; its Tick handler stays attached.
                    _timer?.Stop();
                    
                    if (_timerPaymentCancel != null)
                    {
                        _timerPaymentCancel.Dispose();
                        _timerPaymentCancel = null;
                    }

                    if (_socket != null)
                    {
                        try
                        {
                            // The disconnect handler is detached before disposal, so a disconnect
                            // reported during or after disposal does not reach it.
                            _socket.DisconnectedEvent = null;
                            _socket.Dispose();
                            _socket = null;
                        }
                        catch (Exception e)
                        {
                            PluginContext.Logger.Error(e, e.Message);
                        }
                    }
                }
            }
            catch (ObjectDisposedException e)
            {
                PluginContext.Logger.Error(e, e.Message);
            }
            catch (AggregateException e)
            {
                PluginContext.Logger.Error(e, e.Message);
            }

            // Runs after either logged exception type as well as on normal completion.
            base.Dispose(disposing);
        }

        #endregion
    }
}
