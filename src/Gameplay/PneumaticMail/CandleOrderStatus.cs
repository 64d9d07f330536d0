/*
 * Candle order states in declared order, from issued through stamped to sent.
 */
namespace _Project.Develop.Runtime.Gameplay.PneumaticMail
{
    public enum CandleOrderStatus
    {
        Issued,
        Opened,
        Fulfilled,
        Stamped,
        Dispatching,
        Sent
    }
}
