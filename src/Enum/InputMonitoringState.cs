/*
 * The states of the input-monitoring state machine. Context.State moves between them on card
 * readings, PIN entry, maintenance, remote-connection and lock events, and CSV log lines record
 * each state by its name.
 */
namespace OctpassInputIgnore.Enum
{
    /// <summary>
    /// 入力監視の状態
    /// </summary>
    public enum InputMonitoringState
    {
        Initialize,
        NoCardWatch,
        NotRegistedCardWatch,
        RegistedNotLoginUserCardWatch1,
        RegistedNotLoginUserCardWatch2,
        RegistedCardPINWatch,
        RegistedCardNotRegistedPINWatch,
        RegistedCardInputAllow,
        RegistedCardPINInputAllow,
        RegistedCardPINError,
        AdminMaintenance,
        RDPConnectTrying,
        WindowsLock,
        ForceEnd
    }
}
