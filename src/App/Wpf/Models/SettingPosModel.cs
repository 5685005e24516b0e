/*
 * Drives the window where the NewPay point of sale is chosen. Run loads the list from the server
 * on a pool thread; on failure it asks the cashier to retry, or closes if they decline. Once
 * loaded, the entry matching the saved PosKey is preselected. SelectPos stores the chosen key in
 * the shared config and saves it to file. Closing, and minimizing around dialogs, are signalled
 * through RxWindowStatus.ChangeStateSubject instead of touching the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FpsRestClients.Models;
using FpsRestClients.Pos;
using Plugin.App.Helpers;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.App.Wpf.Models
{
    public class SettingPosModel : BaseModel
    {
        private readonly IViewManager _viewManager;
        private readonly ILogger _logger;
        private readonly IFpsPosRestClient _posRestClient;

        private List<FpsPos> _posList = new List<FpsPos>();
        public List<FpsPos> PosList
        {
            get => _posList;
            private set
            {
                _posList = value;
                OnPropertyChanged(nameof(PosList));
            }
        }

        private FpsPos _selectedPos;
        public FpsPos SelectedPos
        {
            get => _selectedPos;
            set
            {
                _selectedPos = value;
                OnPropertyChanged(nameof(SelectedPos));
            }
        }

        public SettingPosModel(IViewManager viewManager, ILogger logger, IFpsPosRestClient posRestClient)
        {
            _viewManager = viewManager;
            _logger = logger;
            _posRestClient = posRestClient;
        }

        public override void Run()
        {
            // LoadPosList blocks on the server call and on retry dialogs, so it runs off the
            // calling thread.
            Task.Run(LoadPosList);
        }

        public void SelectPos()
        {
            try
            {
                // The view model's SelectCommand enables this only when SelectedPos is set.
                PluginContext.FpsConfig.PosKey = SelectedPos.Key;
                ConfigManager.FpsConfigSave(PluginContext.FpsConfig);
                _logger.Information("Выбрана касса NewPay {PosKey} {PosName}", SelectedPos.Key, SelectedPos.Name);
                Close();
            }
            catch (Exception e)
            {
                _logger.Error(e, e.Message);
                // On yes, SelectPos calls itself to try again, asking after each failure until the
                // cashier declines.
                if (AskRetry($"Не удалось сохранить выбор кассы: {e.Message}"))
                    SelectPos();
            }
        }

        public void Close()
        {
            RxWindowStatus.ChangeStateSubject.OnNext(false);
        }

        private void LoadPosList()
        {
            var response = _posRestClient.GetPos();
            while (response.Code != FpsResponseCode.Ok)
            {
                // A failed Code with CodeError Ok is reported as no access to NewPay; any other
                // CodeError is shown by its number.
                var message = response.CodeError == FpsResponseCodeError.Ok
                    ? $"Не удалось получить доступ к NewPay: {response.Error}"
                    : $"Ошибка NewPay: [{(int)response.CodeError}] {response.Error}";
                if (!AskRetry(message))
                {
                    Close();
                    return;
                }
                response = _posRestClient.GetPos();
            }

            PosList = response.Pos;
            // If no entry has the saved key, as before any choice is made, SelectedPos stays null.
            SelectedPos = response.Pos.FirstOrDefault(pos => pos.Key == PluginContext.FpsConfig.PosKey);
        }

        // Окно сворачивается, пока открыто окно iikoFront
        private bool AskRetry(string message)
        {
            // true is sent before and after the dialog, which by the subject's contract minimizes
            // this window and then restores it.
            RxWindowStatus.ChangeStateSubject.OnNext(true);
            var retry = _viewManager.ShowYesNoPopup("Выбор кассы", message + "\nПовторить?");
            RxWindowStatus.ChangeStateSubject.OnNext(true);
            return retry;
        }
    }
}
