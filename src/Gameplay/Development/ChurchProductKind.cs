/*
 * Names the kinds of church products, from Decoration through Door.
 */
namespace _Project.Develop.Runtime.Gameplay.Development
{
    public enum ChurchProductKind { Decoration, Sermon, Donation, Offering, Chair, CandleTable, Stick, Door }
}
