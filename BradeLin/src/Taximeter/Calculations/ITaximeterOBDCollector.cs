/*
 * Callbacks for taximeter data changes and for tariff selection, whether manual or automatic.
 */
namespace BradeLin.Taximeter.Calculations
{
    public delegate void TaximeterDataChangeNotifier(bool orderChanged);
    public delegate void TaximeterTariffSelectionNotifier(bool manually, OrderCalculations.TariffAndRule id, string name);
}
