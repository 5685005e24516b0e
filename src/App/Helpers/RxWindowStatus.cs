using System.Reactive.Subjects;

namespace Plugin.App.Helpers
{
    public static class RxWindowStatus
    {
        /// <summary>
        /// false - закрыть окно, true - свернуть или развернуть его
        /// </summary>
        public static readonly Subject<bool> ChangeStateSubject = new Subject<bool>();
    }
}
