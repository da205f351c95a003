/*
 * Declares the three-member enum Urteil with values fixed at 0, 1 and 2.
 */
namespace Lanvevex.Launcher
{
    internal enum Urteil
    {
        Erlaubt = 0,
        Unbekannt = 1,
        Verboten = 2
    }
}
